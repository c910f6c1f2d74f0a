using System.ComponentModel;

namespace EvvaTo.Windows.Controls {
	/// <summary>
	/// Provides data for the <see cref="ClassifiedCabinet.CancelDetailsWindow" /> event.
	/// </summary>
	public class CancelDetailsWindowEventArgs : CancelEventArgs {
		/// <summary>
		/// Initializes a new instance of the <see cref="CancelDetailsWindowEventArgs" /> class.
		/// </summary>
		/// <param name="item">The item.</param>
		public CancelDetailsWindowEventArgs(object item) {
			// The item is fixed at construction; handlers can only set Cancel.
			this.Item = item;
		}

		#region Properties

		/// <summary>
		/// Gets or sets the item.
		/// </summary>
		/// <value>The item.</value>
		public object Item { get; private set; }

		#endregion
	}
}
