using System;

namespace EvvaTo.Windows.Controls {
	/// <summary>
	/// Listens to an event of one owner and passes it on to a handler that it holds only weakly, so
	/// the owner of the event does not keep the handler alive. Once the handler has been collected,
	/// the next event detaches the listener.
	/// </summary>
	internal abstract class WeakEventListener<TEventOwner, TEventArgs> : IEventListener<TEventOwner, TEventArgs>
		where TEventOwner : class
		where TEventArgs : EventArgs {
		// One delegate for the listener's life, so DetachInternal gets the same one that was attached.
		private readonly EventHandler<TEventArgs> internalHandler;
		private TEventOwner eventOwner;
		private WeakReference handlerReference;

		protected WeakEventListener() {
			this.internalHandler = this.OnEvent;
		}

		public void Attach(TEventOwner eventOwnerObject, IEventHandler<TEventArgs> handler) {
			if (eventOwnerObject == null)
				throw new ArgumentNullException("eventOwnerObject");
			if (handler == null)
				throw new ArgumentNullException("handler");

			// One owner per listener: attaching again first leaves the previous owner.
			this.Detach();
			this.eventOwner = eventOwnerObject;
			this.handlerReference = new WeakReference(handler);
			this.AttachInternal(eventOwnerObject, this.internalHandler);
		}

		public void Detach() {
			if (this.eventOwner == null)
				return;

			this.DetachInternal(this.eventOwner, this.internalHandler);
			this.eventOwner = null;
			this.handlerReference = null;
		}

		protected abstract void AttachInternal(TEventOwner eventOwnerObject, EventHandler<TEventArgs> internalHandler);

		protected abstract void DetachInternal(TEventOwner eventOwnerObject, EventHandler<TEventArgs> internalHandler);

		private void OnEvent(object sender, TEventArgs e) {
			IEventHandler<TEventArgs> handler = this.handlerReference == null ? null : this.handlerReference.Target as IEventHandler<TEventArgs>;
			if (handler != null)
				handler.HandleEvent(sender, e);
			else
				this.Detach();
		}
	}
}
