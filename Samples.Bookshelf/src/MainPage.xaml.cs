using System;
using System.Windows;
using System.Windows.Controls;
using EvvaTo.Windows.Controls;

namespace Samples.Bookshelf
{
	/// <summary>
	/// Main page: the cabinet of book shelves over the main view model
	/// </summary>
	public partial class MainPage : UserControl
	{
		internal TextBlock LoadingIndicator;
		internal ClassifiedCabinet Cabinet;

		/// <summary>
		/// The view model behind the page
		/// </summary>
		private readonly MainViewModel viewModel = new MainViewModel();

		public MainPage()
		{
			this.InitializeComponent();

			this.DataContext = this.viewModel;
			this.Cabinet.CancelDetailsWindow += this.viewModel.OnDetailsWindowOpening;
			this.Loaded += (sender, e) => this.viewModel.LoadData();
		}

		private void InitializeComponent()
		{
			Application.LoadComponent(this, new Uri("/Samples.Bookshelf;component/MainPage.xaml", UriKind.Relative));
		}
	}
}
