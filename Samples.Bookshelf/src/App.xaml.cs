using System;
using System.Windows;

namespace Samples.Bookshelf
{
	/// <summary>
	/// The public bookshelf application
	/// </summary>
	public partial class App : Application
	{
		public App()
		{
			this.Startup += this.Application_Startup;

			this.InitializeComponent();
		}

		/// <summary>
		/// Address of the bookshelf data service (initParams' BookshelfService)
		/// </summary>
		public static Uri BookshelfServiceUri { get; private set; }

		/// <summary>
		/// Address of the bookshelf web site that '~/' paths are relative to (initParams' BookshelfWeb)
		/// </summary>
		public static Uri BookshelfWebUri { get; private set; }

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			BookshelfServiceUri = new Uri(e.InitParams["BookshelfService"], UriKind.RelativeOrAbsolute);
			BookshelfWebUri = new Uri(e.InitParams["BookshelfWeb"], UriKind.RelativeOrAbsolute);

			this.RootVisual = new MainPage();
		}

		private void InitializeComponent()
		{
			Application.LoadComponent(this, new Uri("/Samples.Bookshelf;component/App.xaml", UriKind.Relative));
		}
	}
}
