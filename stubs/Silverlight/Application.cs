// Stand-in for Silverlight's Application (System.Windows): Startup with the plug-in's InitParams,
// Exit, UnhandledException, Resources, RootVisual and Current. The host program starts it.
using System.Collections.Generic;
using System.Windows.Markup;

namespace System.Windows
{
    public class StartupEventArgs : EventArgs
    {
        internal StartupEventArgs(IDictionary<string, string> initParams)
        {
            InitParams = initParams;
        }

        public IDictionary<string, string> InitParams { get; private set; }
    }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        static Application current;
        readonly ResourceDictionary resources = new ResourceDictionary();
        UIElement rootVisual;

        public Application()
        {
            current = this;
        }

        public static Application Current
        {
            get { return current; }
        }

        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public ResourceDictionary Resources
        {
            get { return resources; }
        }

        public UIElement RootVisual
        {
            get { return rootVisual; }
            set
            {
                // As in Silverlight, the root visual can be set once.
                if (rootVisual != null) throw new InvalidOperationException("RootVisual is already set.");
                rootVisual = value;
                LayoutManager.Roots.Insert(0, value);
                value.InvalidateMeasure();
            }
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.LoadComponent(component, resourceLocator);
        }

        /// <summary>Raises Startup with the plug-in's initParams; the host calls it.</summary>
        public void Start(IDictionary<string, string> initParams)
        {
            if (Startup != null) Startup(this, new StartupEventArgs(initParams));
        }

        /// <summary>Raises Exit; the host calls it when it closes.</summary>
        public void Stop()
        {
            if (Exit != null) Exit(this, EventArgs.Empty);
        }

        /// <summary>
        /// Hands an exception from queued work to UnhandledException; one left unhandled goes to the
        /// browser log, as the plug-in reports it to the page. False when no app runs.
        /// </summary>
        internal static bool ReportUnhandled(Exception e)
        {
            var app = current;
            if (app == null) return false;
            var args = new ApplicationUnhandledExceptionEventArgs(e is Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e, false);
            if (app.UnhandledException != null) app.UnhandledException(app, args);
            if (!args.Handled) Browser.HtmlPage.Log.Add("error: " + args.ExceptionObject.GetType().Name + ": " + args.ExceptionObject.Message);
            return true;
        }
    }
}
