// Stand-in for the phone's runtime: builds an element tree from the app's embedded XAML.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class Xaml
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        static XElement Markup(Assembly assembly, string path)
        {
            using var stream = assembly.GetManifestResourceStream(path) ?? throw new ArgumentException("no XAML at " + path);
            return XElement.Load(stream);
        }

        internal static string ClassOf(Assembly assembly, string path) => (string)Markup(assembly, path).Attribute(X + "Class");

        /// <summary>Loads "/Assembly;component/path.xaml" onto the component.</summary>
        internal static void Load(object component, Uri uri)
        {
            var parts = uri.OriginalString.TrimStart('/').Split(";component/");
            var assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == parts[0]);
            Fill(component, Markup(assembly, parts[1]), component);
        }

        /// <summary>The default xmlns names System.Windows.Controls and System.Windows; clr-namespace:NS names NS in any loaded assembly.</summary>
        static Type TypeOf(XName name)
        {
            var namespaces = name.NamespaceName == Presentation
                ? new[] { "System.Windows.Controls", "System.Windows" }
                : new[] { name.NamespaceName.Substring("clr-namespace:".Length).Split(';')[0] };
            return namespaces.SelectMany(ns => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(ns + "." + name.LocalName)))
                .FirstOrDefault(t => t != null) ?? throw new ArgumentException("no type for " + name);
        }

        static object Create(XElement element, FrameworkElement parent, object component)
        {
            var type = TypeOf(element.Name);
            if (type == typeof(DataTemplate))
                return new DataTemplate { Build = () => Create(element.Elements().First(), parent, component) };
            var created = Activator.CreateInstance(type);
            if (created is FrameworkElement framework) framework.Parent = parent;
            Fill(created, element, component);
            return created;
        }

        static void Fill(object target, XElement element, object component)
        {
            var type = target.GetType();
            var framework = target as FrameworkElement;
            foreach (var attribute in element.Attributes())
            {
                if (attribute.Name == X + "Name") framework.Name = attribute.Value;
                if (attribute.Name.Namespace != XNamespace.None) continue;
                // An attribute that names neither a property nor an event is skipped without
                // notice, as are unknown property elements below; Silverlight's parser raises a
                // XamlParseException for these.
                var property = type.GetProperty(attribute.Name.LocalName);
                var e = type.GetEvent(attribute.Name.LocalName);
                if (property != null && attribute.Value.StartsWith("{Binding"))
                    ((DependencyObject)target).SetBinding(property.Name, (Binding)Extension(attribute.Value, framework));
                else if (property != null && property.CanWrite)
                    property.SetValue(target, Value(attribute.Value, property.PropertyType, framework));
                else if (e != null)
                    e.AddEventHandler(target, component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .CreateDelegate(e.EventHandlerType, component));
            }
            foreach (var child in element.Elements())
            {
                var dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    Add(target, Create(child, framework, component));
                    continue;
                }
                var property = type.GetProperty(child.Name.LocalName.Substring(dot + 1));
                if (property == null) continue;
                var current = property.GetValue(target);
                foreach (var valueElement in child.Elements())
                {
                    var value = Create(valueElement, framework, component);
                    if (current is IDictionary dictionary) dictionary[(string)valueElement.Attribute(X + "Key")] = value;
                    else if (current is IList list) list.Add(value);
                    else property.SetValue(target, value);
                }
            }
        }

        static void Add(object parent, object child)
        {
            if (parent is Panel panel) panel.Children.Add((UIElement)child);
            else if (parent is Selector selector) selector.Items.Add(child);
            else if (parent is ContentControl content) content.Content = child;
        }

        static object Value(string text, Type type, FrameworkElement element)
        {
            if (text.StartsWith("{")) return Extension(text, element);
            if (type.IsEnum) return Enum.Parse(type, text);
            // No XAML type converters run here. Values go through Convert.ChangeType, so text such
            // as a Thickness or a Brush works only on properties that these stubs declare as
            // string.
            return type == typeof(object) ? text : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>{StaticResource key} or {Binding Path, Name=Value, ...}, where a value may itself be {StaticResource key}.</summary>
        static object Extension(string text, FrameworkElement element)
        {
            var body = text.Substring(1, text.Length - 2).Trim();
            var space = body.IndexOf(' ');
            var kind = space < 0 ? body : body.Substring(0, space);
            var arguments = space < 0 ? "" : body.Substring(space + 1);
            // Anything other than StaticResource, such as {x:Null} or {TemplateBinding ...}, is
            // read as a Binding here, whereas Silverlight supports those extensions.
            if (kind == "StaticResource") return element.Resources[arguments.Trim()];
            var binding = new Binding();
            foreach (var part in SplitTopLevel(arguments))
            {
                var equals = part.IndexOf('=');
                if (equals < 0) binding.Path = part;
                else
                {
                    var value = part.Substring(equals + 1).Trim();
                    // A name that Binding has no property for here, such as Mode, makes
                    // GetProperty return null and throws NullReferenceException, though
                    // Silverlight accepts Mode.
                    typeof(Binding).GetProperty(part.Substring(0, equals).Trim())
                        .SetValue(binding, value.StartsWith("{") ? Extension(value, element) : value);
                }
            }
            return binding;
        }

        static IEnumerable<string> SplitTopLevel(string text)
        {
            int depth = 0, start = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i == text.Length || (text[i] == ',' && depth == 0))
                {
                    if (text.Substring(start, i - start).Trim() is var part && part != "") yield return part;
                    start = i + 1;
                }
                else if (text[i] == '{') depth++;
                else if (text[i] == '}') depth--;
            }
        }
    }
}
