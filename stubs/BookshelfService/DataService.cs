// Replacement for the bookshelf WCF data service: the entity sets, queries ($filter with eq/and/a
// boolean member, $orderby, $select, a key), inserts, merges and deletes, the SearchBooks service
// operation and $batch, in OData v2 Atom, as far as the two apps use them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace BookshelfService
{
    /// <summary>One HTTP answer: status, content type, extra headers and body.</summary>
    public class Reply
    {
        public Reply(int status, string contentType, byte[] body)
        {
            this.Status = status;
            this.ContentType = contentType;
            this.Body = body;
        }

        public int Status { get; }

        public string ContentType { get; }

        public byte[] Body { get; }

        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string> { { "DataServiceVersion", "1.0;" } };

        public string Text => Encoding.UTF8.GetString(this.Body);
    }

    /// <summary>An entity set: its entity type's name, its properties with their Edm types, its rows.</summary>
    public class EntitySet
    {
        public EntitySet(string name, string type, string properties)
        {
            this.Name = name;
            this.Type = type;
            this.Properties = properties.Split(' ').Select(p => p.Split(':')).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "String");
        }

        public string Name { get; }

        public string Type { get; }

        public Dictionary<string, string> Properties { get; }

        public List<Dictionary<string, object>> Rows { get; } = new List<Dictionary<string, object>>();
    }

    public class DataService
    {
        public const string Root = "/BookshelfService.svc/";
        private const string Crlf = "\r\n";
        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        private static readonly XNamespace D = "http://schemas.microsoft.com/ado/2007/08/dataservices";
        private static readonly XNamespace M = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";

        private readonly EntitySet[] sets =
        {
            new EntitySet("Categories", "Category", "ID:Int32 Name OrderPosition:Int32"),
            new EntitySet("Books", "Book", "ID:Int32 Title Author Description TitleUrl CoverPath IsPublished:Boolean PublishDate:DateTime CreationDate:DateTime Tags"),
            new EntitySet("BooksCategories", "BookCategory", "ID:Int32 BookID:Int32 CategoryID:Int32"),
            new EntitySet("Tags", "Tag", "ID:Int32 TagName"),
            new EntitySet("BuyLinks", "BuyLink", "ID:Int32 BookID:Int32 Link ImageUri"),
        };

        /// <summary>Seeds every set from the data file: one element a row, one attribute a property.</summary>
        public DataService(XDocument seed)
        {
            foreach (var set in this.sets)
            {
                foreach (var element in seed.Root.Element(set.Name).Elements())
                {
                    var row = NewRow(set);
                    foreach (var attribute in element.Attributes())
                    {
                        row[attribute.Name.LocalName] = Parse(set.Properties[attribute.Name.LocalName], attribute.Value);
                    }
                    set.Rows.Add(row);
                }
            }
        }

        /// <summary>Answers one request to the service; uri is absolute, its path under <see cref="Root"/>.</summary>
        public Reply Handle(string method, Uri uri, string contentType, string body)
        {
            string baseUri = uri.GetLeftPart(UriPartial.Authority) + Root;
            string resource = Uri.UnescapeDataString(uri.AbsolutePath.Substring(Root.Length));
            var options = uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : string.Empty);
            try
            {
                if (resource == "$batch" && method == "POST")
                {
                    return this.Batch(baseUri, contentType, body);
                }
                if (resource == "SearchBooks" && method == "GET")
                {
                    return Feed(baseUri, this.Set("Books"), this.Search(options), options);
                }
                // Only a set name with an optional key matches here. $metadata, $count, property
                // and navigation paths such as Books(1)/Title, and Content-ID references such as
                // $1 inside a changeset all get 404, whereas WCF Data Services serves each of
                // them.
                var match = Regex.Match(resource, @"^(\w+)(?:\((?:ID=)?([^)]*)\))?$");
                var set = match.Success ? this.sets.FirstOrDefault(s => s.Name == match.Groups[1].Value) : null;
                if (set == null)
                {
                    return Error(404, "Resource not found for the segment '" + resource + "'.");
                }
                string key = match.Groups[2].Value;
                Dictionary<string, object> row = null;
                if (key.Length > 0)
                {
                    int id = int.Parse(key, CultureInfo.InvariantCulture);
                    row = set.Rows.FirstOrDefault(r => (int)r["ID"] == id);
                    if (row == null)
                    {
                        return Error(404, "Resource not found for the segment '" + resource + "'.");
                    }
                }
                switch (method)
                {
                    case "GET":
                        if (row == null)
                        {
                            // Only $filter, $orderby and $select take effect here. $top, $skip,
                            // $expand and $inlinecount are accepted and ignored, whereas WCF Data
                            // Services applies them, so a paged query gets every matching row.
                            return Feed(baseUri, set, Query(set.Rows, options), options);
                        }
                        return Xml(200, "application/atom+xml;type=entry;charset=utf-8", WithNamespaces(baseUri, Entry(baseUri, set, row, options)));
                    case "POST":
                        row = NewRow(set);
                        Apply(set, row, body);
                        row["ID"] = set.Rows.Select(r => (int)r["ID"]).DefaultIfEmpty().Max() + 1;
                        set.Rows.Add(row);
                        var created = Xml(201, "application/atom+xml;type=entry;charset=utf-8", WithNamespaces(baseUri, Entry(baseUri, set, row, options)));
                        created.Headers["Location"] = baseUri + set.Name + "(" + row["ID"] + ")";
                        return created;
                    case "MERGE":
                    case "PUT":
                        if (row == null)
                        {
                            break;
                        }
                        if (method == "PUT")
                        {
                            NewRow(set).Where(p => p.Key != "ID").ToList().ForEach(p => row[p.Key] = p.Value);
                        }
                        Apply(set, row, body);
                        return new Reply(204, null, new byte[0]);
                    case "DELETE":
                        if (row == null)
                        {
                            break;
                        }
                        set.Rows.Remove(row);
                        return new Reply(204, null, new byte[0]);
                }
                return Error(405, "The method " + method + " is not allowed on '" + resource + "'.");
            }
            catch (Exception e) when (e is FormatException || e is XmlException || e is KeyNotFoundException || e is InvalidCastException || e is OverflowException)
            {
                return Error(400, e.Message);
            }
        }

        private static Dictionary<string, object> NewRow(EntitySet set)
        {
            return set.Properties.ToDictionary(p => p.Key, p => p.Value == "Int32" ? 0 : p.Value == "Boolean" ? false : p.Value == "DateTime" ? (object)DateTime.MinValue : null);
        }

        private static object Parse(string type, string text)
        {
            switch (type)
            {
                case "Int32": return int.Parse(text, CultureInfo.InvariantCulture);
                case "Boolean": return XmlConvert.ToBoolean(text);
                case "DateTime": return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.Unspecified);
                default: return text;
            }
        }

        private static string Format(object value)
        {
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("yyyy-MM-dd'T'HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture).TrimEnd('.');
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>A literal of a $filter or a service operation's parameter: 'text', true, false, null, datetime'…' or a number.</summary>
        private static object Literal(string text)
        {
            text = text.Trim();
            if (text.StartsWith("datetime'"))
            {
                return Parse("DateTime", text.Substring(9).TrimEnd('\''));
            }
            if (text.Length >= 2 && text[0] == '\'' && text[text.Length - 1] == '\'')
            {
                return text.Substring(1, text.Length - 2).Replace("''", "'");
            }
            if (text == "true" || text == "false")
            {
                return text == "true";
            }
            return text == "null" ? null : (object)int.Parse(text, CultureInfo.InvariantCulture);
        }

        private static IEnumerable<Dictionary<string, object>> Query(IEnumerable<Dictionary<string, object>> rows, Dictionary<string, string> options)
        {
            string filter;
            if (options.TryGetValue("$filter", out filter))
            {
                foreach (string term in Regex.Split(filter.Trim(), @"\s+and\s+"))
                {
                    // A term using any other operator, such as OrderPosition gt 1 or a substringof
                    // call, fails this match and gives 400 here, whereas WCF Data Services
                    // evaluates it.
                    var match = Regex.Match(term.Trim().Trim('(', ')').Trim(), @"^(\w+)(?:\s+eq\s+(.+))?$");
                    if (!match.Success)
                    {
                        throw new FormatException("Unsupported filter '" + term + "'.");
                    }
                    string name = match.Groups[1].Value;
                    object value = match.Groups[2].Success ? Literal(match.Groups[2].Value) : true;
                    rows = rows.Where(r => Equals(r[name], value)).ToList();
                }
            }
            string orderBy;
            if (options.TryGetValue("$orderby", out orderBy))
            {
                foreach (string key in orderBy.Split(',').Reverse())
                {
                    string[] words = key.Trim().Split(' ');
                    rows = words.Length > 1 && words[1] == "desc"
                        ? rows.OrderByDescending(r => r[words[0]], Comparer<object>.Default).ToList()
                        : rows.OrderBy(r => r[words[0]], Comparer<object>.Default).ToList();
                }
            }
            return rows;
        }

        /// <summary>
        /// SearchBooks: the text in the title or the author (any case; empty finds all), the shelf
        /// (-1 is any) and every one of the comma-joined tags among the book's own.
        /// </summary>
        private IEnumerable<Dictionary<string, object>> Search(Dictionary<string, string> options)
        {
            string text = (string)Literal(options["searchText"]);
            int categoryID = (int)Literal(options["categoryID"]);
            var tags = ((string)Literal(options["tags"])).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim());
            Func<object, bool> hasText = value => ((string)value ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
            var links = this.Set("BooksCategories").Rows;
            return this.Set("Books").Rows
                .Where(b => hasText(b["Title"]) || hasText(b["Author"]))
                .Where(b => categoryID == -1 || links.Any(l => Equals(l["BookID"], b["ID"]) && (int)l["CategoryID"] == categoryID))
                .Where(b => tags.All(t => ((string)b["Tags"] ?? string.Empty).Split(',').Any(own => own.Trim().Equals(t, StringComparison.OrdinalIgnoreCase))))
                .OrderBy(b => (string)b["Title"])
                .ToList();
        }

        private EntitySet Set(string name)
        {
            return this.sets.First(s => s.Name == name);
        }

        /// <summary>Copies an Atom entry's properties onto a row.</summary>
        private static void Apply(EntitySet set, Dictionary<string, object> row, string body)
        {
            foreach (var property in XElement.Parse(body).Descendants(M + "properties").First().Elements())
            {
                string type;
                if (set.Properties.TryGetValue(property.Name.LocalName, out type) && property.Name.LocalName != "ID")
                {
                    row[property.Name.LocalName] = (string)property.Attribute(M + "null") == "true" ? null : Parse(type, property.Value);
                }
            }
        }

        private static XElement WithNamespaces(string baseUri, XElement element)
        {
            element.Add(
                new XAttribute(XNamespace.Xml + "base", baseUri),
                new XAttribute(XNamespace.Xmlns + "d", D),
                new XAttribute(XNamespace.Xmlns + "m", M));
            return element;
        }

        private static Reply Feed(string baseUri, EntitySet set, IEnumerable<Dictionary<string, object>> rows, Dictionary<string, string> options)
        {
            var feed = new XElement(
                Atom + "feed",
                new XElement(Atom + "title", new XAttribute("type", "text"), set.Name),
                new XElement(Atom + "id", baseUri + set.Name),
                new XElement(Atom + "updated", XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc)),
                new XElement(Atom + "link", new XAttribute("rel", "self"), new XAttribute("title", set.Name), new XAttribute("href", set.Name)),
                rows.Select(row => Entry(baseUri, set, row, options)));
            return Xml(200, "application/atom+xml;charset=utf-8", WithNamespaces(baseUri, feed));
        }

        private static XElement Entry(string baseUri, EntitySet set, Dictionary<string, object> row, Dictionary<string, string> options)
        {
            string select;
            var names = options.TryGetValue("$select", out select) && select != "*" ? select.Split(',').Select(s => s.Trim()) : set.Properties.Keys;
            string edit = set.Name + "(" + row["ID"] + ")";
            return new XElement(
                Atom + "entry",
                new XElement(Atom + "id", baseUri + edit),
                new XElement(Atom + "title", new XAttribute("type", "text")),
                new XElement(Atom + "updated", XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc)),
                new XElement(Atom + "author", new XElement(Atom + "name")),
                new XElement(Atom + "link", new XAttribute("rel", "edit"), new XAttribute("title", set.Type), new XAttribute("href", edit)),
                new XElement(Atom + "category", new XAttribute("term", "BookshelfModel." + set.Type), new XAttribute("scheme", "http://schemas.microsoft.com/ado/2007/08/dataservices/scheme")),
                new XElement(
                    Atom + "content",
                    new XAttribute("type", "application/xml"),
                    new XElement(
                        M + "properties",
                        names.Select(name => new XElement(
                            D + name,
                            set.Properties[name] == "String" ? null : new XAttribute(M + "type", "Edm." + set.Properties[name]),
                            row[name] == null ? new XAttribute(M + "null", "true") : null,
                            row[name] == null ? null : Format(row[name]))))));
        }

        private static Reply Xml(int status, string contentType, XElement element)
        {
            string text = "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>" + element.ToString(SaveOptions.DisableFormatting);
            return new Reply(status, contentType, Encoding.UTF8.GetBytes(text));
        }

        private static Reply Error(int status, string message)
        {
            var error = new XElement(M + "error", new XElement(M + "code"), new XElement(M + "message", new XAttribute(XNamespace.Xml + "lang", "en-US"), message));
            return Xml(status, "application/xml;charset=utf-8", error);
        }

        /// <summary>
        /// $batch: each query operation gets its own answer; each changeset's operations run in
        /// order and are answered in one nested part, each echoing its Content-ID.
        /// </summary>
        private Reply Batch(string baseUri, string contentType, string body)
        {
            string boundary = "batchresponse_" + Guid.NewGuid();
            var text = new StringBuilder();
            foreach (string part in Parts(body, contentType))
            {
                string[] mime = Split(part);
                text.Append("--" + boundary + Crlf);
                if (mime[0].IndexOf("multipart/mixed", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    string changeset = "changesetresponse_" + Guid.NewGuid();
                    text.Append("Content-Type: multipart/mixed; boundary=" + changeset + Crlf + Crlf);
                    // Each operation of a changeset runs and is answered on its own, so a failing
                    // one leaves the earlier ones applied and gets its own error part. WCF Data
                    // Services instead answers a failed changeset with a single error response for
                    // the whole changeset.
                    foreach (string operation in Parts(mime[1], mime[0]))
                    {
                        text.Append("--" + changeset + Crlf + this.Operation(baseUri, operation));
                    }
                    text.Append("--" + changeset + "--" + Crlf);
                }
                else
                {
                    text.Append(this.Operation(baseUri, part));
                }
            }
            text.Append("--" + boundary + "--" + Crlf);
            return new Reply(202, "multipart/mixed; boundary=" + boundary, Encoding.UTF8.GetBytes(text.ToString()));
        }

        /// <summary>Runs one application/http part of a batch and writes its answer as a part.</summary>
        private string Operation(string baseUri, string part)
        {
            string[] mime = Split(part);
            string[] http = Split(mime[1]);
            string[] lines = http[0].Split(new[] { Crlf, "\n" }, StringSplitOptions.None);
            string[] requestLine = lines[0].Split(' ');
            var headers = mime[0].Split(new[] { Crlf, "\n" }, StringSplitOptions.None).Concat(lines.Skip(1))
                .Where(l => l.Contains(":")).ToLookup(l => l.Substring(0, l.IndexOf(':')).Trim(), l => l.Substring(l.IndexOf(':') + 1).Trim(), StringComparer.OrdinalIgnoreCase);
            var reply = this.Handle(requestLine[0], new Uri(new Uri(baseUri), requestLine[1]), headers["Content-Type"].FirstOrDefault(), http[1]);
            var text = new StringBuilder("Content-Type: application/http" + Crlf + "Content-Transfer-Encoding: binary" + Crlf + Crlf);
            text.Append("HTTP/1.1 " + reply.Status + " " + Regex.Replace(((HttpStatusCode)reply.Status).ToString(), @"\B([A-Z][a-z])", " $1") + Crlf);
            foreach (string contentId in headers["Content-ID"])
            {
                text.Append("Content-ID: " + contentId + Crlf);
            }
            if (reply.ContentType != null)
            {
                text.Append("Content-Type: " + reply.ContentType + Crlf);
            }
            foreach (var header in reply.Headers)
            {
                text.Append(header.Key + ": " + header.Value + Crlf);
            }
            return text.Append(Crlf + reply.Text + Crlf).ToString();
        }

        /// <summary>The parts of a multipart body whose boundary the content type names.</summary>
        private static IEnumerable<string> Parts(string body, string contentType)
        {
            string boundary = Regex.Match(contentType, @"boundary=""?([^"";]+)").Groups[1].Value;
            var pieces = body.Split(new[] { "--" + boundary }, StringSplitOptions.None);
            return pieces.Skip(1).TakeWhile(p => !p.StartsWith("--")).Select(p => Regex.Replace(Regex.Replace(p, @"^\r?\n", string.Empty), @"\r?\n$", string.Empty));
        }

        /// <summary>Splits headers from content at the first empty line.</summary>
        private static string[] Split(string text)
        {
            var match = Regex.Match(text, @"\r?\n\r?\n");
            return match.Success
                ? new[] { text.Substring(0, match.Index), text.Substring(match.Index + match.Length) }
                : new[] { text, string.Empty };
        }
    }
}
