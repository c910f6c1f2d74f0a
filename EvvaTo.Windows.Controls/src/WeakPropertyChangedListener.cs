/*
 * Adds and removes a handler on an object's PropertyChanged event, supplying the event-specific
 * attach and detach steps of the generic weak listener base.
 */
using System;
using System.ComponentModel;



namespace EvvaTo.Windows.Controls {
	/// <summary>
	/// Represents a base implementation of <see cref="WeakPropertyChangedListener" />
	/// for attaching/detaching to/from <see cref="INotifyPropertyChanged.PropertyChanged"/> events.
	/// </summary>	
	internal class WeakPropertyChangedListener : WeakEventListener<INotifyPropertyChanged, PropertyChangedEventArgs> {
		protected override void AttachInternal(INotifyPropertyChanged eventOwnerObject, EventHandler<PropertyChangedEventArgs> internalHandler) {
			if (eventOwnerObject == null)
				throw new ArgumentNullException("eventOwnerObject");
			if (internalHandler == null)
				throw new ArgumentNullException("internalHandler");

			// The handler is wrapped in a new delegate over internalHandler's Invoke; a delegate
			// built the same way compares equal, which lets detaching find it.
			eventOwnerObject.PropertyChanged += new PropertyChangedEventHandler(internalHandler.Invoke);
		}

		protected override void DetachInternal(INotifyPropertyChanged eventOwnerObject, EventHandler<PropertyChangedEventArgs> internalHandler) {
			if (eventOwnerObject == null)
				throw new ArgumentNullException("eventOwnerObject");
			if (internalHandler == null)
				throw new ArgumentNullException("internalHandler");

			// Removal only takes effect when the same internalHandler instance that was attached
			// is passed here.
			eventOwnerObject.PropertyChanged -= new PropertyChangedEventHandler(internalHandler.Invoke);
		}
	}
}
