// Stand-in for the browser page that starts a Silverlight app: `SilverlightHost app.dll "initParams"`.
// Prints the screen after start and after each command read from standard input.
using System;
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
