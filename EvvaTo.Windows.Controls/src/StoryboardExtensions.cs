/*
 * Builds a double animation from the given duration, optional start and end values and easing
 * function, aims it at one target property, and appends it to the storyboard.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace EvvaTo.Windows.Controls
{
    internal static class StoryboardExtensions
    {
        public static void AddAnimation(
            this Storyboard storyboard,
            DependencyObject target,
            DependencyProperty property,
            Duration duration,
            double? from = null,
            double? toValue = null,
            IEasingFunction easingFunction = null)
        {
            var animation = new DoubleAnimation
            {
                Duration = duration,
                From = from,
                To = toValue,
                EasingFunction = easingFunction
            };

            // Target and property are set on the animation itself, so each added animation can aim
            // at a different object.
            Storyboard.SetTarget(animation, target);
            Storyboard.SetTargetProperty(animation, new PropertyPath(property));

            storyboard.Children.Add(animation);
        }
    }
}
