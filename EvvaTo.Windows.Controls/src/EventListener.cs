/*
 * Contracts for a listener that attaches a handler object to an event owner and later detaches it.
 */
using System;

namespace EvvaTo.Windows.Controls {
    internal interface IEventHandler<TEventArgs> where TEventArgs : EventArgs {
        void HandleEvent(Object sender, TEventArgs e);
    }

    internal interface IEventListener<TEventOwner, TEventArgs> where TEventOwner : class where TEventArgs : EventArgs {
        void Attach(TEventOwner eventOwnerObject, IEventHandler<TEventArgs> handler);
        /// <summary>
        /// Takes no arguments, so it relies on what Attach was given.
        /// </summary>
        void Detach();
    }
}
