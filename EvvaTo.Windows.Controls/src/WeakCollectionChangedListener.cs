/*
 * Adapts the generic weak listener to INotifyCollectionChanged: its attach and detach hooks add
 * and remove the listener's handler on the owner's CollectionChanged event, rejecting a null owner
 * or handler.
 */
using System;
using System.Collections.Specialized;

namespace EvvaTo.Windows.Controls {
	/// <summary>
	/// Attaches to and detaches from <see cref="INotifyCollectionChanged.CollectionChanged"/> events
	/// for a <see cref="WeakEventListener{TEventOwner, TEventArgs}" />.
	/// </summary>
	internal class WeakCollectionChangedListener : WeakEventListener<INotifyCollectionChanged, NotifyCollectionChangedEventArgs> {
		protected override void AttachInternal(INotifyCollectionChanged eventOwnerObject, EventHandler<NotifyCollectionChangedEventArgs> internalHandler) {
			if (eventOwnerObject == null)
				throw new ArgumentNullException("eventOwnerObject");
			if (internalHandler == null)
				throw new ArgumentNullException("internalHandler");

			// Removal at detach matches this wrapper because both wrappers have the same target
			// and method, internalHandler.Invoke, and the base passes the same internalHandler
			// instance both times.
			eventOwnerObject.CollectionChanged += new NotifyCollectionChangedEventHandler(internalHandler.Invoke);
		}

		protected override void DetachInternal(INotifyCollectionChanged eventOwnerObject, EventHandler<NotifyCollectionChangedEventArgs> internalHandler) {
			if (eventOwnerObject == null)
				throw new ArgumentNullException("eventOwnerObject");
			if (internalHandler == null)
				throw new ArgumentNullException("internalHandler");

			eventOwnerObject.CollectionChanged -= new NotifyCollectionChangedEventHandler(internalHandler.Invoke);
		}
	}
}
