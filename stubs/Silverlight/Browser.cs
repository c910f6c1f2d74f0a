// Stand-in for Silverlight's browser bridge (System.Windows.Browser): HtmlPage.Window.Eval shows
// the script in the host's browser log instead of running it.
using System.Collections.Generic;

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        static readonly HtmlWindow window = new HtmlWindow();

        public static HtmlWindow Window
        {
            get { return window; }
        }

        /// <summary>What the host shows beside the app: message boxes and the browser log.</summary>
        internal static readonly List<string> Log = new List<string>();
    }

    public sealed class HtmlWindow
    {
        public object Eval(string code)
        {
            HtmlPage.Log.Add("browser: " + code);
            return null;
        }
    }
}
