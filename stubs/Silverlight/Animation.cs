// Stand-in for Silverlight's animations (System.Windows.Media.Animation): a storyboard applies each
// animation's end value at once, raises Completed through the dispatcher, and SkipToFill keeps
// those end values. Easing functions are kept but not evaluated, since no frames are drawn.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Markup;

namespace System.Windows.Media.Animation
{
    public enum EasingMode { EaseOut, EaseIn, EaseInOut }
    public enum FillBehavior { HoldEnd, Stop }

    public interface IEasingFunction
    {
        double Ease(double normalizedTime);
    }

    public abstract class EasingFunctionBase : DependencyObject, IEasingFunction
    {
        public EasingMode EasingMode { get; set; }

        /// <summary>
        /// Ease returns its input unchanged for every EasingMode, so a CubicEase here maps 0.5 to
        /// 0.5, whereas Silverlight's would bend the value along a cubic curve.
        /// </summary>
        public double Ease(double normalizedTime)
        {
            return normalizedTime;
        }
    }

    public class CubicEase : EasingFunctionBase
    {
    }

    public struct KeyTime
    {
        readonly TimeSpan timeSpan;
        KeyTime(TimeSpan timeSpan) { this.timeSpan = timeSpan; }
        public TimeSpan TimeSpan { get { return timeSpan; } }
        public static KeyTime FromTimeSpan(TimeSpan timeSpan) { return new KeyTime(timeSpan); }
        public static implicit operator KeyTime(TimeSpan timeSpan) { return new KeyTime(timeSpan); }
        public override string ToString() { return timeSpan.ToString(); }
    }

    public abstract class Timeline : DependencyObject
    {
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(Duration), typeof(Timeline), new PropertyMetadata(Duration.Automatic));
        /// <summary>
        /// BeginTime has no default here and reads null, whereas Silverlight's reads zero; Begin in
        /// this stub ignores both BeginTime and Duration.
        /// </summary>
        public static readonly DependencyProperty BeginTimeProperty = DependencyProperty.Register("BeginTime", typeof(TimeSpan?), typeof(Timeline), null);

        public Duration Duration { get { return (Duration)GetValue(DurationProperty); } set { SetValue(DurationProperty, value); } }
        public TimeSpan? BeginTime { get { return (TimeSpan?)GetValue(BeginTimeProperty); } set { SetValue(BeginTimeProperty, value); } }
        /// <summary>
        /// FillBehavior.Stop is ignored here, so end values stay until Stop is called, whereas
        /// Silverlight returns the property to its base value once the timeline ends.
        /// </summary>
        public FillBehavior FillBehavior { get; set; }
        public event EventHandler Completed;

        internal void RaiseCompleted()
        {
            if (Completed != null) Completed(this, EventArgs.Empty);
        }

        /// <summary>The value the animation ends on, given the property's value without it.</summary>
        internal abstract object EndValue(object baseValue);
    }

    public sealed class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
        public double? By { get; set; }
        public IEasingFunction EasingFunction { get; set; }

        internal override object EndValue(object baseValue)
        {
            if (To.HasValue) return To.Value;
            if (By.HasValue) return (From ?? (double)baseValue) + By.Value;
            return baseValue;
        }
    }

    public abstract class ObjectKeyFrame : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(ObjectKeyFrame), null);
        public static readonly DependencyProperty KeyTimeProperty = DependencyProperty.Register("KeyTime", typeof(KeyTime), typeof(ObjectKeyFrame), null);
        public object Value { get { return GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
        public KeyTime KeyTime { get { return (KeyTime)GetValue(KeyTimeProperty); } set { SetValue(KeyTimeProperty, value); } }
    }

    public sealed class DiscreteObjectKeyFrame : ObjectKeyFrame
    {
    }

    [ContentProperty("KeyFrames")]
    public sealed class ObjectAnimationUsingKeyFrames : Timeline
    {
        readonly Collection<ObjectKeyFrame> keyFrames = new Collection<ObjectKeyFrame>();
        public Collection<ObjectKeyFrame> KeyFrames { get { return keyFrames; } }

        internal override object EndValue(object baseValue)
        {
            var last = keyFrames.OrderBy(k => k.KeyTime.TimeSpan).LastOrDefault();
            return last == null ? baseValue : last.Value;
        }
    }

    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        public static readonly DependencyProperty TargetNameProperty = DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), null);
        public static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), null);
        static readonly DependencyProperty TargetProperty = DependencyProperty.RegisterAttached("Target", typeof(DependencyObject), typeof(Storyboard), null);

        readonly Collection<Timeline> children = new Collection<Timeline>();
        readonly List<KeyValuePair<DependencyObject, DependencyProperty>> animated = new List<KeyValuePair<DependencyObject, DependencyProperty>>();
        int run;

        public Collection<Timeline> Children { get { return children; } }

        public static void SetTarget(Timeline timeline, DependencyObject target) { timeline.SetValue(TargetProperty, target); }
        public static void SetTargetName(Timeline element, string name) { element.SetValue(TargetNameProperty, name); }
        public static string GetTargetName(Timeline element) { return (string)element.GetValue(TargetNameProperty); }
        public static void SetTargetProperty(Timeline element, PropertyPath path) { element.SetValue(TargetPropertyProperty, path); }
        public static PropertyPath GetTargetProperty(Timeline element) { return (PropertyPath)element.GetValue(TargetPropertyProperty); }

        public void Begin()
        {
            // No name scope is passed, so children given only a TargetName are skipped and only
            // those set through SetTarget take effect; Silverlight resolves TargetName from the
            // storyboard's own name scope.
            Begin(null);
        }

        /// <summary>Applies every end value; names are looked up from the given element (a template's root).</summary>
        internal void Begin(FrameworkElement nameScope)
        {
            int thisRun = ++run;
            foreach (var child in children)
            {
                var target = (DependencyObject)child.GetValue(TargetProperty);
                var name = GetTargetName(child);
                if (target == null && name != null && nameScope != null) target = nameScope.FindName(name) as DependencyObject;
                var path = GetTargetProperty(child);
                // A child whose target or property cannot be resolved is skipped without error,
                // whereas Silverlight throws an InvalidOperationException.
                if (target == null || path == null) continue;
                DependencyProperty dp;
                target = path.ResolveOwner(target, out dp);
                if (target == null || dp == null) continue;
                target.SetAnimatedValue(dp, this, ValueConverter.ConvertTo(child.EndValue(target.GetBaseValue(dp)), dp.PropertyType));
                animated.Add(new KeyValuePair<DependencyObject, DependencyProperty>(target, dp));
            }
            Dispatcher.BeginInvoke(() =>
            {
                if (thisRun != run) return;
                foreach (var child in children) child.RaiseCompleted();
                RaiseCompleted();
            });
        }

        /// <summary>The end values already stand from Begin, and Completed follows as it would.</summary>
        public void SkipToFill()
        {
        }

        public void Stop()
        {
            run++;
            foreach (var pair in animated) pair.Key.ClearAnimatedValue(pair.Value, this);
            animated.Clear();
        }

        internal override object EndValue(object baseValue)
        {
            return baseValue;
        }
    }
}
