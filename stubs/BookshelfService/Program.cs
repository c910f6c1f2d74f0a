// Replacement for the bookshelf web service that both apps call: `BookshelfService http://127.0.0.1:PORT/`.
// Serves the data service (OData v2, Atom) at /BookshelfService.svc/, the image upload handler at
// /UploadImage.ashx and the web site's files (Site/) at /. Data lives in memory, seeded from seed.xml.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace BookshelfService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: BookshelfService http://127.0.0.1:PORT/");
                return 2;
            }
            Start(args[0]);
            Console.WriteLine("Listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>Listens at the prefix with fresh data from seed.xml, serving on a background thread.</summary>
        public static void Start(string prefix)
        {
            string root = Path.GetDirectoryName(new Uri(typeof(Program).Assembly.CodeBase).LocalPath);
            var service = new DataService(XDocument.Load(Path.Combine(root, "seed.xml")));
            string site = Path.Combine(root, "Site");
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            var thread = new Thread(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    try
                    {
                        Serve(context, service, site);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(e);
                    }
                    finally
                    {
                        context.Response.Close();
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private static void Serve(HttpListenerContext context, DataService service, string site)
        {
            var request = context.Request;
            Console.WriteLine(request.HttpMethod + " " + request.RawUrl);
            var memory = new MemoryStream();
            request.InputStream.CopyTo(memory);
            byte[] body = memory.ToArray();
            string path = request.Url.AbsolutePath;
            Reply reply;
            if (path.StartsWith(DataService.Root, StringComparison.OrdinalIgnoreCase))
            {
                var uri = new Uri(request.Url.GetLeftPart(UriPartial.Authority) + request.RawUrl);
                reply = service.Handle(request.HttpMethod, uri, request.ContentType, Encoding.UTF8.GetString(body));
            }
            else if (path.Equals("/UploadImage.ashx", StringComparison.OrdinalIgnoreCase) && request.HttpMethod == "POST")
            {
                reply = new Reply(200, "text/plain", Encoding.UTF8.GetBytes(Upload(body, site)));
            }
            else
            {
                string file = Path.Combine(site, Uri.UnescapeDataString(path.TrimStart('/')));
                reply = File.Exists(file)
                    ? new Reply(200, "image/" + Path.GetExtension(file).TrimStart('.'), File.ReadAllBytes(file))
                    : new Reply(404, "text/plain", Encoding.UTF8.GetBytes("Not found: " + path));
            }
            var response = context.Response;
            response.StatusCode = reply.Status;
            response.ContentType = reply.ContentType;
            foreach (var header in reply.Headers)
            {
                response.AddHeader(header.Key, header.Value);
            }
            response.ContentLength64 = reply.Body.Length;
            response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
        }

        /// <summary>
        /// Stores the request body under the site's Images folder; answers the two lines the admin
        /// app's FileUpload reads.
        /// </summary>
        private static string Upload(byte[] body, string site)
        {
            if (body.Length == 0)
            {
                return "FileUploadFailed\nThe request holds no file.";
            }
            string extension = body[0] == 0x89 ? ".png" : body[0] == (byte)'G' ? ".gif" : ".jpg";
            string name = "Images/" + Guid.NewGuid().ToString("N") + extension;
            File.WriteAllBytes(Path.Combine(site, name), body);
            return "FileUploadSucceeded\n~/" + name;
        }
    }
}
