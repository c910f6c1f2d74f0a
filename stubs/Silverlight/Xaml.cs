// Stand-in for Silverlight's XAML reader (System.Windows.Markup.XamlReader and
// Application.LoadComponent): a small reader on System.Xml that builds the project's .xaml files
// (x:Class roots, x:Name, x:Key, resources, StaticResource, Binding, TemplateBinding, property
// elements, content properties, attached properties, clr-namespace prefixes and event handlers).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    public static class XamlReader
    {
        public static object Load(string xaml)
        {
            return new XamlLoader(null, Assembly.GetCallingAssembly()).Load(XElement.Parse(xaml), null);
        }
    }

    /// <summary>Builds objects from XAML elements; one loader per file, templates keep theirs.</summary>
    internal sealed class XamlLoader
    {
        const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        readonly object component;
        readonly Assembly localAssembly;
        List<ResourceDictionary> dictionaries = new List<ResourceDictionary>();
        Dictionary<string, object> names = new Dictionary<string, object>();
        DependencyObject templatedParent;

        internal XamlLoader(object component, Assembly localAssembly)
        {
            this.component = component;
            this.localAssembly = localAssembly;
        }

        /// <summary>An assembly's Themes/generic.xaml, or null.</summary>
        internal static ResourceDictionary LoadTheme(Assembly assembly)
        {
            // Any manifest resource whose name ends in generic.xaml is taken as the theme,
            // whatever its folder, where Silverlight looks for the Themes/generic.xaml of the
            // assembly.
            var name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("generic.xaml", StringComparison.OrdinalIgnoreCase));
            if (name == null) return null;
            using (var stream = assembly.GetManifestResourceStream(name))
                return new XamlLoader(null, assembly).Load(XElement.Load(stream), null) as ResourceDictionary;
        }

        /// <summary>Loads an embedded .xaml file into an existing object (the x:Class root).</summary>
        internal static void LoadComponent(object component, Uri resourceLocator)
        {
            var assembly = component.GetType().Assembly;
            new XamlLoader(component, assembly).Load(ReadResource(assembly, resourceLocator), component);
        }

        /// <summary>A new instance of the x:Class that an embedded .xaml file names; its constructor loads the file.</summary>
        internal static object CreateComponent(Assembly assembly, Uri resourceLocator)
        {
            return Activator.CreateInstance(assembly.GetType((string)ReadResource(assembly, resourceLocator).Attribute(XName.Get("Class", XamlNs)), true));
        }

        /// <summary>The embedded .xaml file that the uri's file name names.</summary>
        static XElement ReadResource(Assembly assembly, Uri resourceLocator)
        {
            // Only the file name of the uri is used, so the assembly part and folders of a
            // /Assembly;component/Folder/File.xaml uri are ignored in this stub, unlike
            // Silverlight's Application.LoadComponent, which resolves the whole uri; a file name
            // that two resources share gives the first match.
            var file = Path.GetFileName(resourceLocator.OriginalString);
            var name = assembly.GetManifestResourceNames().FirstOrDefault(n => n == file || n.EndsWith("." + file, StringComparison.Ordinal))
                ?? throw new IOException("No XAML resource for " + resourceLocator);
            using (var stream = assembly.GetManifestResourceStream(name))
                return XElement.Load(stream);
        }

        internal object Load(XElement element, object existing)
        {
            var result = Create(element, existing, null);
            var fe = result as FrameworkElement;
            if (fe != null && names.Count > 0) fe.NameScope = names;
            // The loader itself copies each named object into the component's field of the same
            // name, and only when the field's type accepts the object; a field of another type is
            // skipped without error. In Silverlight, LoadComponent leaves this to the generated
            // InitializeComponent, which calls FindName for each field.
            if (component != null) FillNamedFields();
            return result;
        }

        void FillNamedFields()
        {
            foreach (var pair in names)
            {
                var field = component.GetType().GetField(pair.Key, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null && field.FieldType.IsInstanceOfType(pair.Value)) field.SetValue(component, pair.Value);
            }
        }

        #region Types

        Type ResolveType(XName name)
        {
            var ns = name.NamespaceName;
            string local = name.LocalName;
            if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                var parts = ns.Substring("clr-namespace:".Length).Split(';');
                var assemblyName = parts.Length > 1 ? parts[1].Substring(parts[1].IndexOf('=') + 1) : null;
                var assembly = assemblyName == null ? localAssembly : AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName) ?? TryLoad(assemblyName);
                // Silverlight's own assemblies (Interactivity, the toolkit, navigation) are this stand-in.
                var type = (assembly ?? typeof(XamlLoader).Assembly).GetType(parts[0] + "." + local);
                if (type == null) throw new XamlParseException("Unknown type " + parts[0] + "." + local);
                return type;
            }
            return KnownTypes.Find(local) ?? throw new XamlParseException("Unknown type " + local);
        }

        static Assembly TryLoad(string assemblyName)
        {
            try { return Assembly.Load(assemblyName); }
            catch (FileNotFoundException) { return null; }
        }

        Type ResolveTypeName(XElement scope, string qualified)
        {
            int colon = qualified.IndexOf(':');
            XNamespace ns = colon < 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(qualified.Substring(0, colon));
            return ResolveType(ns + qualified.Substring(colon + 1));
        }

        static PropertyInfo ContentProperty(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var attribute = t.GetCustomAttributes(typeof(ContentPropertyAttribute), false).Cast<ContentPropertyAttribute>().FirstOrDefault();
                if (attribute != null) return type.GetProperty(attribute.Name);
            }
            return null;
        }

        #endregion

        #region Elements

        object Create(XElement element, object existing, Type styleTarget)
        {
            var type = existing != null ? existing.GetType() : ResolveType(element.Name);
            if (IsTemplate(type)) return CreateTemplate(element, type);
            if (type.IsPrimitive || type == typeof(string) || type.IsEnum)
                return ValueConverter.ConvertTo(element.Value, type);

            var instance = existing ?? Activator.CreateInstance(type);
            var fe = instance as FrameworkElement;
            var d = instance as DependencyObject;
            if (d != null && templatedParent != null) d.TemplatedParent = templatedParent;
            int pushed = 0;
            if (fe != null)
            {
                dictionaries.Insert(0, fe.Resources);
                pushed++;
            }
            var dictionary = instance as ResourceDictionary;
            if (dictionary != null)
            {
                dictionaries.Insert(0, dictionary);
                pushed++;
            }
            var style = instance as Style;

            // Resources first, so the attributes and children can refer to them.
            foreach (var child in element.Elements().Where(e => e.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal)))
                SetPropertyElement(instance, child, styleTarget);

            var attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList();
            var targetType = attributes.FirstOrDefault(a => a.Name.LocalName == "TargetType");
            if (style != null && targetType != null) styleTarget = ResolveTypeName(element, targetType.Value);
            foreach (var attribute in attributes.OrderBy(a => a.Name.LocalName == "Value" ? 1 : 0))
                SetAttribute(instance, element, attribute, styleTarget);

            var content = new List<object>();
            foreach (var node in element.Nodes())
            {
                var child = node as XElement;
                if (child != null)
                {
                    if (child.Name.LocalName.Contains('.'))
                    {
                        if (!child.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal)) SetPropertyElement(instance, child, styleTarget);
                        continue;
                    }
                    var value = Create(child, null, styleTarget);
                    if (dictionary != null) AddResource(dictionary, child, value);
                    else content.Add(value);
                }
                var text = node as XText;
                if (text != null && text.Value.Trim().Length > 0) content.Add(text.Value.Trim());
            }
            if (content.Count > 0) SetContent(instance, element, content);
            dictionaries.RemoveRange(0, pushed);
            return instance;
        }

        void SetContent(object instance, XElement element, List<object> content)
        {
            var property = ContentProperty(instance.GetType());
            if (property == null) throw new XamlParseException(instance.GetType().Name + " has no content property");
            var list = property.GetValue(instance, null) as IList;
            if (list != null && !(property.PropertyType == typeof(object)))
            {
                foreach (var item in content) list.Add(item);
                return;
            }
            SetMember(instance, property.Name, content.Count == 1 ? content[0] : string.Concat(content));
        }

        void AddResource(ResourceDictionary dictionary, XElement element, object value)
        {
            var key = element.Attribute(XName.Get("Key", XamlNs));
            object resourceKey = key != null ? (object)key.Value : (value as Style)?.TargetType;
            if (resourceKey == null) throw new XamlParseException("Resource without x:Key");
            dictionary[resourceKey] = value;
        }

        void SetPropertyElement(object instance, XElement element, Type styleTarget)
        {
            var name = element.Name.LocalName;
            var ownerName = name.Substring(0, name.IndexOf('.'));
            var member = name.Substring(name.IndexOf('.') + 1);
            var children = element.Elements().ToList();
            var ownerType = ResolveType(element.Name.Namespace + ownerName);
            var getter = ownerType.GetMethod("Get" + member, BindingFlags.Public | BindingFlags.Static);
            bool attached = !ownerType.IsInstanceOfType(instance) && getter != null;
            object current = attached ? getter.Invoke(null, new[] { instance }) : instance.GetType().GetProperty(member)?.GetValue(instance, null);
            var dictionary = current as ResourceDictionary;
            if (dictionary != null)
            {
                dictionaries.Insert(0, dictionary);
                foreach (var child in children)
                    AddResource(dictionary, child, Create(child, null, styleTarget));
                dictionaries.RemoveAt(0);
                return;
            }
            var list = current as IList;
            if (list != null && !(children.Count == 1 && IsCollection(ResolveType(children[0].Name)) ))
            {
                foreach (var child in children) list.Add(Create(child, null, styleTarget));
                return;
            }
            var value = children.Count > 0 ? Create(children[0], null, styleTarget) : element.Value;
            if (attached) SetAttached(instance, ownerType, member, value);
            else SetMember(instance, member, value);
        }

        static bool IsCollection(Type type)
        {
            return typeof(IList).IsAssignableFrom(type);
        }

        static bool IsTemplate(Type type)
        {
            return typeof(FrameworkTemplate).IsAssignableFrom(type);
        }

        /// <summary>A template keeps its XAML; each use builds it anew with its own names.</summary>
        object CreateTemplate(XElement element, Type type)
        {
            var template = (FrameworkTemplate)Activator.CreateInstance(type);
            var target = element.Attribute("TargetType");
            if (target != null && template is ControlTemplate) ((ControlTemplate)template).TargetType = ResolveTypeName(element, target.Value);
            var key = element.Attribute(XName.Get("Key", XamlNs));
            var root = element.Elements().FirstOrDefault();
            if (root == null) return template;
            var scopeDictionaries = dictionaries.ToList();
            template.Factory = parent =>
            {
                var loader = new XamlLoader(component, localAssembly) { dictionaries = scopeDictionaries.ToList(), templatedParent = parent };
                var result = (FrameworkElement)loader.Create(root, null, null);
                result.NameScope = loader.names;
                result.IsTemplateRoot = true;
                return result;
            };
            return template;
        }

        #endregion

        #region Attributes and members

        void SetAttribute(object instance, XElement element, XAttribute attribute, Type styleTarget)
        {
            var name = attribute.Name;
            var value = attribute.Value;
            if (name.NamespaceName == XamlNs)
            {
                if (name.LocalName == "Name") RegisterName(instance, value);
                return;
            }
            // An attribute in any other namespace is skipped whether or not mc:Ignorable lists its
            // prefix, where Silverlight's parser skips only the prefixes that mc:Ignorable names
            // and fails on others. Of the x: attributes, only x:Name does anything here; x:Class
            // in particular is accepted and ignored even through XamlReader.Load, which in
            // Silverlight rejects XAML that declares one.
            if (name.NamespaceName.Length > 0 && !name.NamespaceName.StartsWith("clr-namespace:", StringComparison.Ordinal) && !name.NamespaceName.StartsWith("http://schemas.microsoft.com/winfx/2006/xaml/presentation", StringComparison.Ordinal))
                return;   // design-time attributes (d:, mc:)
            var local = name.LocalName;
            if (local == "Name" && instance is FrameworkElement)
            {
                RegisterName(instance, value);
                return;
            }

            if (local.Contains('.'))
            {
                var ownerType = ResolveType(name.Namespace == XNamespace.None ? element.GetDefaultNamespace() + local.Substring(0, local.IndexOf('.')) : name.Namespace + local.Substring(0, local.IndexOf('.')));
                SetAttached(instance, ownerType, local.Substring(local.IndexOf('.') + 1), Markup(instance, element, value, null));
                return;
            }

            var eventInfo = instance.GetType().GetEvent(local);
            if (eventInfo != null && component != null)
            {
                var method = component.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                eventInfo.AddEventHandler(instance, Delegate.CreateDelegate(eventInfo.EventHandlerType, component, method));
                return;
            }

            if (instance is Setter && local == "Property")
            {
                var owner = value.Contains('.') ? ResolveTypeName(element, value.Substring(0, value.IndexOf('.'))) : styleTarget;
                ((Setter)instance).Property = DependencyProperty.Find(owner, value.Substring(value.IndexOf('.') + 1)) ?? throw new XamlParseException("No property " + value + " on " + owner);
                return;
            }
            if (local == "TargetType" || (instance is Style && local == "BasedOn" && !value.StartsWith("{", StringComparison.Ordinal)))
            {
                SetMember(instance, local, ResolveTypeName(element, value));
                return;
            }
            if (instance is Setter && local == "Value")
            {
                var setter = (Setter)instance;
                setter.Value = Markup(instance, element, value, setter.Property == null ? typeof(object) : setter.Property.PropertyType);
                return;
            }
            SetMember(instance, local, Markup(instance, element, value, MemberType(instance, local)));
        }

        void RegisterName(object instance, string name)
        {
            names[name] = instance;
            var property = instance.GetType().GetProperty("Name", typeof(string));
            if (property != null && property.CanWrite) SetMember(instance, "Name", name);
        }

        static Type MemberType(object instance, string name)
        {
            var d = instance as DependencyObject;
            var dp = d == null ? null : DependencyProperty.Find(instance.GetType(), name);
            if (dp != null) return dp.PropertyType;
            var property = instance.GetType().GetProperty(name);
            return property == null ? typeof(object) : property.PropertyType;
        }

        static void SetMember(object instance, string name, object value)
        {
            var d = instance as DependencyObject;
            var dp = d == null ? null : DependencyProperty.Find(instance.GetType(), name);
            var expression = value as BindingExpressionBase;
            if (dp != null)
            {
                d.SetValue(dp, expression != null ? value : ValueConverter.ConvertTo(value, dp.PropertyType));
                return;
            }
            var property = instance.GetType().GetProperty(name) ?? throw new XamlParseException("No member " + name + " on " + instance.GetType().Name);
            property.SetValue(instance, ValueConverter.ConvertTo(value, property.PropertyType), null);
        }

        static void SetAttached(object instance, Type ownerType, string name, object value)
        {
            var dp = DependencyProperty.Find(ownerType, name);
            if (dp != null && instance is DependencyObject)
            {
                ((DependencyObject)instance).SetValue(dp, value is BindingExpressionBase ? value : ValueConverter.ConvertTo(value, dp.PropertyType));
                return;
            }
            var setter = ownerType.GetMethod("Set" + name, BindingFlags.Public | BindingFlags.Static) ?? throw new XamlParseException("No attached property " + ownerType.Name + "." + name);
            setter.Invoke(null, new[] { instance, ValueConverter.ConvertTo(value, setter.GetParameters()[1].ParameterType) });
        }

        #endregion

        #region Markup extensions

        /// <summary>A plain string, or the value a markup extension gives.</summary>
        object Markup(object instance, XElement scope, string text, Type targetType)
        {
            if (!text.StartsWith("{", StringComparison.Ordinal)) return text;
            if (text.StartsWith("{}", StringComparison.Ordinal)) return text.Substring(2);
            var inner = text.Substring(1, text.Length - 2).Trim();
            int space = inner.IndexOfAny(new[] { ' ', ',' });
            var kind = space < 0 ? inner : inner.Substring(0, space);
            var args = SplitArguments(space < 0 ? string.Empty : inner.Substring(space + 1));
            var positional = args.Where(a => a.Key == null).Select(a => a.Value).ToList();
            // The prefix is dropped before the kind is matched, so any prefix, or none, selects
            // the same extension; Silverlight instead resolves the prefix to its namespace, so a
            // wrong prefix fails there but not here.
            switch (kind.Substring(kind.IndexOf(':') + 1))
            {
                case "Null":
                    return null;
                case "Type":
                    return ResolveTypeName(scope, positional[0]);
                case "StaticResource":
                    return FindResource(positional.Count > 0 ? positional[0] : args.First(a => a.Key == "ResourceKey").Value);
                case "TemplateBinding":
                    return new BindingExpression(new Binding(positional[0]) { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
                case "RelativeSource":
                    return new RelativeSource((RelativeSourceMode)Enum.Parse(typeof(RelativeSourceMode), positional.Count > 0 ? positional[0] : args.First(a => a.Key == "Mode").Value));
                case "Binding":
                    var binding = new Binding(positional.Count > 0 ? positional[0] : null);
                    foreach (var arg in args.Where(a => a.Key != null))
                    {
                        var property = typeof(Binding).GetProperty(arg.Key) ?? throw new XamlParseException("No Binding." + arg.Key);
                        var value = Markup(binding, scope, arg.Value, property.PropertyType);
                        property.SetValue(binding, ValueConverter.ConvertTo(value, property.PropertyType), null);
                    }
                    return new BindingExpression(binding);
                default:
                    throw new XamlParseException("Unknown markup extension " + kind);
            }
        }

        object FindResource(string key)
        {
            foreach (var dictionary in dictionaries)
                if (dictionary.Contains(key)) return dictionary[key];
            var app = Application.Current;
            if (app != null && app.Resources.Contains(key)) return app.Resources[key];
            throw new XamlParseException("No resource " + key);
        }

        /// <summary>Splits "a, B=c, D={E f}" at top-level commas into positional and named arguments.</summary>
        static List<KeyValuePair<string, string>> SplitArguments(string text)
        {
            var result = new List<KeyValuePair<string, string>>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i < text.Length)
                {
                    char c = text[i];
                    if (c == '\'') quoted = !quoted;
                    if (quoted) continue;
                    if (c == '{') depth++;
                    if (c == '}') depth--;
                    if (c != ',' || depth > 0) continue;
                }
                var part = text.Substring(start, i - start).Trim();
                start = i + 1;
                if (part.Length == 0) continue;
                int equals = part.IndexOf('=');
                int brace = part.IndexOf('{');
                bool named = equals > 0 && (brace < 0 || equals < brace);
                result.Add(named
                    ? new KeyValuePair<string, string>(part.Substring(0, equals).Trim(), part.Substring(equals + 1).Trim().Trim('\''))
                    : new KeyValuePair<string, string>(null, part.Trim('\'')));
            }
            return result;
        }

        #endregion
    }

    /// <summary>
    /// Carries only a message in this stub; Silverlight's XamlParseException also reports
    /// LineNumber and LinePosition for the place in the XAML that failed, and nothing here fills
    /// them.
    /// </summary>
    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
    }
}
