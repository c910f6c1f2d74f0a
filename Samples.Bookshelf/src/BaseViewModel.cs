using System.ComponentModel;

namespace Samples.Bookshelf
{
	/// <summary>
	/// Base of the view models: raises PropertyChanged for the views' bindings
	/// </summary>
	public abstract class BaseViewModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Tells the views that a property has changed
		/// </summary>
		/// <param name="propertyName">
		/// Name of the changed property
		/// </param>
		protected void OnPropertyChanged(string propertyName)
		{
			var handler = this.PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
