using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Browser;

namespace Samples.Bookshelf.Admin
{
    /// <summary>
    /// Main application class.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Initializes a new instance of the App class.
        /// </summary>
        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            this.InitializeComponent();
        }

        public static Uri BookshelfServiceUri { get; private set; }

        public static Uri BookshelfWebUri { get; private set; }

        public static string BookshelfUploadImageHandler { get; private set; }

        private static string GetParameter(string parameterName, IDictionary<string, string> initParams)
        {
            // All three startup parameters are required; a missing or empty one throws during
            // startup, before the main page is created.
            if (!initParams.ContainsKey(parameterName))
            {
                throw new ArgumentException(string.Format("The '{0}' parameter was not found.", parameterName));
            }

            string url = initParams[parameterName];
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentException(string.Format("The '{0}' parameter is empty.", parameterName));
            }

            return url;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string bookshelfServiceUri = GetParameter("BookshelfService", e.InitParams);
            // Relative addresses are accepted and kept unresolved.
            BookshelfServiceUri = new Uri(bookshelfServiceUri, UriKind.RelativeOrAbsolute);

            string bookshelfWebUri = GetParameter("BookshelfWeb", e.InitParams);
            BookshelfWebUri = new Uri(bookshelfWebUri, UriKind.RelativeOrAbsolute);

            BookshelfUploadImageHandler = GetParameter("BookshelfUploadImageHandler", e.InitParams);

            // The page is created only after every address property is set, so code it runs during
            // construction can read them.
            this.RootVisual = new MainPage();
        }

        private void Application_Exit(object sender, EventArgs e)
        {
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // When a debugger is attached the exception stays unhandled so the debugger can stop
            // on it.
            if (!Debugger.IsAttached)
            {
                // NOTE: This will allow the application to continue running after an exception is thrown
                // and not handled, but this may not be ideal if the developer does not realize an 
                // unhandled exception has occurred.
                e.Handled = true;

                // If the app is running outside of the debugger then report the exception using
                // the browser's exception mechanism. 
                // On IE this will display it a yellow alert icon in the status bar and Firefox
                // will display a script error.
                Deployment.Current.Dispatcher.BeginInvoke(() => ReportErrorToDOM(e));
            }
        }

        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // The text is inserted into a double-quoted script literal. Backslashes are
                // doubled, double quotes become single quotes, and every kind of line break
                // becomes the two characters \n, so the message cannot end the literal early.
                errorMsg = errorMsg.Replace(@"\", @"\\").Replace('"', '\'').Replace("\r\n", @"\n").Replace("\n", @"\n").Replace("\r", @"\n");

                // Any failure while reporting is swallowed, since it would otherwise raise another
                // unhandled exception.
                HtmlPage.Window.Eval(
                    "throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
