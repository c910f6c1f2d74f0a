/*
 * Contract for a pannable, zoomable box with X and Y offsets, a readable zoom level and moving or
 * zooming about a point.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace EvvaTo.Windows.Controls
{
    public interface IZoomableBox
    {
        double DeltaX { get; set; }
        double DeltaY { get; set; }
        double CurrentZoomLevel { get; }

        void NavigateToPoint(System.Windows.Point newPosition, double newZoomLevel);

        void Zoom(System.Windows.Point zoomOrigin, double newZoomLevel);

        void FixChildSize();
    }
}
