/*
 * Runs the control library's example app inside the host and checks its behaviour three ways:
 * through the host's text dump of the screen, through its command strings (click, type, select,
 * key, drag, wheel) and through the page's controls. xUnit builds a new instance for each test, so
 * the constructor starts a fresh host and page every time and caches the ZoomableBox and its
 * ChildPresenter from the templates. Shelf and Controller cut the dump down to one shelf's item
 * labels or to the controller's part, and ChildPosition reads the child's pan offset. The assembly
 * attribute makes the tests run one after another.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ClassifiedCabinetExample;
using EvvaTo.Windows.Controls;
using SilverlightHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bookshelf.Tests
{
    /// <summary>The control library's jobs, through the library's example as the host runs it.</summary>
    public class ControlLibraryJobTests
    {
        /// <summary>
        /// Created by the field initializer, before the constructor body runs; every other field is
        /// read from this host once Start has run.
        /// </summary>
        readonly Host host = new Host(new App());
        readonly MainPage page;
        readonly ZoomableBox box;
        readonly FrameworkElement child;

        public ControlLibraryJobTests()
        {
            // Started first because the three lookups below read the page and the templates it
            // produced.
            host.Start(string.Empty);
            page = (MainPage)host.Application.RootVisual;
            // Both lookups go through control templates by part name, so renaming either part
            // breaks every test here during construction or at first use.
            box = (ZoomableBox)page.Cabinet.FindTemplateChild("ZoomableBox");
            child = (FrameworkElement)box.FindTemplateChild("ChildPresenter");
        }

        /// <summary>
        /// Canvas.Left and Top of the presenter, which is how far the zoomed child is panned; the
        /// checks compare it with grid steps and with scaled shelf offsets.
        /// </summary>
        Point ChildPosition
        {
            get { return new Point(Canvas.GetLeft(child), Canvas.GetTop(child)); }
        }

        /// <summary>
        /// Finds the quoted label line at or after the "Cabinet #Cabinet" line, so only labels
        /// below the cabinet count. It then takes the following lines up to the next Shelf,
        /// DetailsWindow or ZoomableBoxController line and keeps only the quoted ones,
        /// comma-joined. Example: the lines "\"Grains\"", "Border", "\"Barley\"", "Shelf" give
        /// "Barley". A label with no shelf after the cabinet gives null, which is how a shelf
        /// emptied by the filter shows.
        /// </summary>
        string Shelf(string label)
        {
            var lines = host.Screen().Split('\n').Select(l => l.Trim()).ToList();
            int start = lines.IndexOf("\"" + label + "\"", lines.IndexOf("Cabinet #Cabinet"));
            if (start < 0) return null;
            return string.Join(",", lines.Skip(start + 1).TakeWhile(l => l != "Shelf" && !l.StartsWith("DetailsWindow") && !l.StartsWith("ZoomableBoxController"))
                .Where(l => l.StartsWith("\"")).Select(l => l.Trim('"')));
        }

        [Fact]
        public void EachCategoryIsAShelfOfItsClassifiedItems()
        {
            Assert.Equal("Apple,Pear,Plum,Cherry,Grape,Melon", Shelf("Fruit"));
            Assert.Equal("Carrot,Leek", Shelf("Vegetables"));
            Assert.Equal("Barley", Shelf("Grains"));
            Assert.DoesNotContain("Nothing matches", host.Screen());

            // A moved category moves its shelf, which keeps its items.
            ((ObservableCollection<Category>)page.Cabinet.CategoriesSource).Move(0, 2);
            // Pump lets the host handle the Move so the dump reflects the new order.
            host.Pump();
            var screen = host.Screen();
            // The leading space keeps the match on the cabinet's own line, and cutting the dump
            // there keeps labels earlier in the dump out of the order check.
            var shelves = screen.Substring(screen.IndexOf(" Cabinet #Cabinet"));
            // Move(0, 2) takes Fruit from first to last, so the expected shelf order is
            // Vegetables, Grains, Fruit.
            Assert.True(shelves.IndexOf("\"Vegetables\"") < shelves.IndexOf("\"Grains\"") && shelves.IndexOf("\"Grains\"") < shelves.IndexOf("\"Fruit\""));
            Assert.Equal("Apple,Pear,Plum,Cherry,Grape,Melon", Shelf("Fruit"));

            // Replaces the whole source rather than clearing it, so the cabinet must follow a new
            // CategoriesSource object and not only its change events.
            page.Cabinet.CategoriesSource = new ObservableCollection<Category>();
            host.Pump();
            Assert.Contains("\"Nothing matches the filter.\"", host.Screen());
        }

        [Fact]
        public void FilterNarrowsShelvesAndDisablesEmptiedCategories()
        {
            // "PL" keeps both Apple and Plum, so matching ignores case; every vegetable and grain
            // drops out.
            host.Run("type FilterTextBox PL");

            Assert.Equal("Apple,Plum", Shelf("Fruit"));
            Assert.Null(Shelf("Vegetables"));
            // Removing \r lets the newline-and-indent pattern match whatever line endings the dump
            // uses, and the six spaces put the label directly under the disabled list item.
            Assert.Contains("CategoriesListItem (disabled)\n      \"Vegetables\"", host.Screen().Replace("\r", ""));
            // Clicking a disabled control makes Run return "disabled", which is how Grains is
            // shown to be disabled as well.
            Assert.Equal("disabled", host.Run("click Grains"));

            host.Run("click Clear");
            Assert.Equal("Carrot,Leek", Shelf("Vegetables"));
            Assert.DoesNotContain("(disabled)\n      \"Grains\"", host.Screen().Replace("\r", ""));
        }

        [Fact]
        public void ChoosingACategoryRaisesTheEventAndBringsItsShelfIntoView()
        {
            // Four zoom-ins come first, so the expected offset below depends on a zoom factor
            // other than 1.
            host.Run("click ZoomInButton");
            host.Run("click ZoomInButton");
            host.Run("click ZoomInButton");
            host.Run("click ZoomInButton");
            var cabinet = (Cabinet)page.Cabinet.FindTemplateChild("Cabinet");
            var vegetables = (FrameworkElement)cabinet.ItemContainerGenerator.ContainerFromIndex(1);
            // The shelf's top in unzoomed cabinet coordinates, read before selecting; container 1
            // is Vegetables, the second category.
            double shelfTop = vegetables.TransformToVisual(cabinet).Transform(new Point()).Y;

            host.Run("select CategoriesList Vegetables");

            Assert.Equal("Shelf Vegetables", page.Status.Text);
            Assert.True(shelfTop > 0);
            // Selecting pans the child so the shelf's top meets the view's top: offset = -shelfTop
            // × zoom. For example, a shelf at 150 with zoom 1.5 gives -225, compared to three
            // decimals.
            Assert.Equal(-shelfTop * box.CurrentZoomLevel, ChildPosition.Y, 3);
            Assert.DoesNotContain("ZoomOutButton (disabled)", Controller());
        }

        [Fact]
        public void ClickingAnItemOpensItsDetailsUnlessTheOpeningIsCancelled()
        {
            host.Run("click Pear");
            Assert.Equal("Details of Pear", page.Status.Text);
            Assert.Contains("DetailsWindow #DetailsWindow\n    Border #Root\n      Button #CloseDialogButton\n        \"Close\"\n      \"Pear\"\n      \"Fruit\"", host.Screen().Replace("\r", ""));

            host.Run("click Close");
            Assert.DoesNotContain("\"Close\"", host.Screen());

            // A cancelling handler keeps the window from opening, yet the status below is still
            // set, so setting the status does not depend on the window being shown.
            page.Cabinet.CancelDetailsWindow += (s, e) => e.Cancel = true;
            host.Run("click Leek");
            Assert.Equal("Details of Leek", page.Status.Text);
            Assert.DoesNotContain("\"Close\"", host.Screen());
        }

        [Fact]
        public void ControllerKeysWheelAndDragMoveAndZoomTheChild()
        {
            // At the host's own plug-in area the shelves fill the view at 1, so only zooming in frees the moves.
            host.Run("click ZoomInButton");
            // One click takes 1 to 1.2; the wheel and zoom-out checks below show the same factor
            // of 1.2 per step.
            Assert.Equal(1.2, box.CurrentZoomLevel, 6);
            Assert.DoesNotContain("(disabled)", Controller());
            // The level stops at MaxZoomLevel, which the dump below reports as 2, and ZoomIn
            // becomes disabled there.
            for (int i = 0; i < 4; i++) host.Run("click ZoomInButton");
            Assert.Equal(box.MaxZoomLevel, box.CurrentZoomLevel);
            Assert.Contains("ZoomInButton (disabled)", Controller());
            Assert.DoesNotContain("ZoomOutButton (disabled)", Controller());

            // A press moves one step; the release snaps to the next step of the grid.
            double stepX = box.DeltaX * box.CurrentZoomLevel, stepY = box.DeltaY * box.CurrentZoomLevel;
            var start = ChildPosition;
            host.Run("key ZoomableBoxController Right");
            host.Run("key ZoomableBoxController Down");
            // Worked example: stepX = 20 and start.X = -25 give ceil(1 + 1.25) = 3, so X becomes
            // -60. That is one step to -45, then the snap on to the next grid line. From start.X =
            // 0 the result is simply -20.
            Assert.Equal(new Point(-stepX * Math.Ceiling(1 - start.X / stepX), -stepY * Math.Ceiling(1 - start.Y / stepY)), ChildPosition);
            Assert.Contains(string.Format("#ChildPresenter at ({0}, {1}) zoom 2", ChildPosition.X, ChildPosition.Y), host.Screen());

            // Dragging moves the child twice as far as the mouse.
            var moved = ChildPosition;
            host.Run("drag ZoomableBox -10 -5");
            // The drag result is exact, with no snapping: the mouse's -10, -5 becomes -20, -10.
            Assert.Equal(new Point(moved.X - 20, moved.Y - 10), ChildPosition);

            // A wheel delta of -120 is one zoom-out step: 2 / 1.2 ≈ 1.667.
            host.Run("wheel ZoomableBox -120");
            Assert.Equal(2 / 1.2, box.CurrentZoomLevel, 6);
            // Three clicks give 1.389, then 1.157, then 1 rather than 0.965, because the level
            // cannot drop below the point where the child fills the view.
            for (int i = 0; i < 3; i++) host.Run("click ZoomOutButton");
            // Zooming out stops where the child still fills the view, above MinZoomLevel here.
            Assert.Equal(1, box.CurrentZoomLevel, 6);
            Assert.Equal("disabled", host.Run("click ZoomOutButton"));
        }

        /// <summary>
        /// Takes the dump from the controller's line to its end, so the disabled checks look only
        /// at the controller's buttons. If that line is missing, IndexOf gives -1 and Substring
        /// throws.
        /// </summary>
        string Controller()
        {
            var screen = host.Screen();
            return screen.Substring(screen.IndexOf("ZoomableBoxController #"));
        }

        [Fact]
        public void TemplatesUseTheConverters()
        {
            // Reads the details window's template states directly; child 1 of each state's
            // storyboard is expected to be the animation whose timing comes from
            // TransitionDuration.
            var window = (DetailsWindow)page.Cabinet.FindTemplateChild("DetailsWindow");
            var root = window.TemplateRoot;
            var states = ((VisualStateGroup)VisualStateManager.GetVisualStateGroups(root)[0]).StateList;
            var open = (DoubleAnimation)states.First(s => s.Name == "Open").Storyboard.Children[1];
            var closing = (ObjectAnimationUsingKeyFrames)states.First(s => s.Name == "Closed").Storyboard.Children[1];
            Assert.Equal(window.TransitionDuration, open.Duration.TimeSpan);
            // Closing's first keyframe falls at half the duration, by integer tick division; for
            // example, 400 ms gives 200 ms.
            Assert.Equal(TimeSpan.FromTicks(window.TransitionDuration.Ticks / 2), closing.KeyFrames[0].KeyTime.TimeSpan);

            var cabinet = (Cabinet)page.Cabinet.FindTemplateChild("Cabinet");
            // The path is cleared and a template set, so each shelf label comes from the template;
            // three "templated" lines mean one per category.
            cabinet.ShelfLabelDisplayMemberPath = null;
            cabinet.ShelfLabelTemplate = new DataTemplate { Factory = parent => new TextBlock { Text = "templated" } };
            host.Pump();
            Assert.Equal(3, host.Screen().Split('\n').Count(l => l.Trim() == "\"templated\""));
        }

        [Fact]
        public void CabinetGivesEveryShelfTheTallestHeight()
        {
            var low = new CategoryWrapper("low") { IsEnabled = true, CategoryItems = new[] { new Border { Height = 40 } } };
            var high = new CategoryWrapper("high") { IsEnabled = true, CategoryItems = new[] { new Border { Height = 90 } } };
            var cabinet = new Cabinet { ItemsSource = new[] { low, high } };
            // This cabinet has no host or parent, so UpdateLayout is the only layout pass before
            // the container heights are read.
            cabinet.UpdateLayout();

            var shelves = Enumerable.Range(0, 2).Select(i => (FrameworkElement)cabinet.ItemContainerGenerator.ContainerFromIndex(i)).ToList();
            Assert.True(shelves[1].ActualHeight > 90);
            // Both shelves take the taller one's height, which exceeds its 90-unit item, so a
            // shelf adds space beyond its content.
            Assert.Equal(shelves[1].ActualHeight, shelves[0].ActualHeight);
        }
    }
}
