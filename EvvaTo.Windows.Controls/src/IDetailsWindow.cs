/*
 * Abstracts a modal details window with a cancellable Closing event, a Closed event and a settable
 * closed position.
 */
using System;
using System.ComponentModel;

namespace EvvaTo.Windows.Controls {
    public interface IDetailsWindow {
        event EventHandler<CancelEventArgs> Closing;
        event EventHandler Closed;
        double ClosedLocationX { get; set; }
        double ClosedLocationY { get; set; }
        Object Content { get; set; }
        void ShowDialog();
        void Close();
    }
}
