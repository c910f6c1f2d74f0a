// Stand-in for the browser page that starts a Silverlight app: `SilverlightHost app.dll "initParams"`.
// Prints the screen after start and after each command read from standard input.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace SilverlightHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: SilverlightHost <app assembly> [initParams]");
                return 2;
            }
            // The app's other assemblies sit beside it, as in the plug-in's package.
            var folder = Path.GetDirectoryName(Path.GetFullPath(args[0]));
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                var file = Path.Combine(folder, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            var assembly = Assembly.LoadFrom(args[0]);
            var appType = assembly.GetTypes().First(t => typeof(Application).IsAssignableFrom(t) && !t.IsAbstract);
            var host = new Host((Application)Activator.CreateInstance(appType));
            host.Start(args.Length > 1 ? args[1] : string.Empty);
            Console.Write(host.Screen());

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                Console.WriteLine("> " + line);
                string said;
                try
                {
                    said = host.Run(line);
                }
                catch (Exception e)
                {
                    said = "error: " + e.Message;
                }
                if (said.Length > 0) Console.WriteLine(said);
                if (line.Trim() == "quit") break;
                Console.Write(host.Screen());
            }
            return 0;
        }
    }
}
