// Stand-in for Silverlight's XAML reader: builds the element tree of a page's embedded XAML.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>Reads "/Assembly;component/File.xaml" (a query is ignored) from the assembly's resources.</summary>
        internal static XElement Read(Uri uri, out Assembly assembly)
        {
            string path = uri.OriginalString.Split('?')[0];
            assembly = Assembly.Load(new AssemblyName(path.Substring(1, path.IndexOf(';') - 1)));
            using (var stream = assembly.GetManifestResourceStream(path.Substring(path.LastIndexOf('/') + 1)))
                return XDocument.Load(stream).Root;
        }

        internal static void Load(FrameworkElement component, Uri uri)
        {
            Assembly assembly;
            component.Names = new Dictionary<string, object>();
            Build(component, Read(uri, out assembly), component);
        }

        static void Build(UIElement element, XElement xml, FrameworkElement component)
        {
            foreach (var attribute in xml.Attributes())
            {
                string name = attribute.Name.LocalName, value = attribute.Value;
                if (attribute.Name == X + "Name")
                {
                    ((FrameworkElement)element).Name = value;
                    component.Names[value] = element;
                    continue;
                }
                // namespaces, x:Class and attached properties such as Grid.Row are not the element's
                if (attribute.Name.Namespace != XNamespace.None || name.Contains(".")) continue;
                var eventInfo = element.GetType().GetEvent(name);
                if (eventInfo != null)
                {
                    var method = component.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    eventInfo.AddEventHandler(element, Delegate.CreateDelegate(eventInfo.EventHandlerType, component, method));
                    continue;
                }
                var property = element.GetType().GetProperty(name);
                if (property == null || !property.CanWrite) continue;
                // Only a bare {Binding Path} is kept, and other markup extensions such as
                // {StaticResource ...} are skipped, whereas Silverlight resolves them.
                if (value.StartsWith("{Binding "))
                    ((FrameworkElement)element).Bindings.Add(new KeyValuePair<PropertyInfo, string>(property, value.Substring(9).TrimEnd('}').Trim()));
                else if (!value.StartsWith("{"))
                {
                    object converted = Convert(value, property.PropertyType);
                    if (converted != null) property.SetValue(element, converted);
                }
            }
            // Property elements such as <Grid.RowDefinitions> are skipped entirely, whereas
            // Silverlight applies them.
            foreach (var childXml in xml.Elements().Where(e => !e.Name.LocalName.Contains(".")))
            {
                var type = typeof(XamlLoader).Assembly.GetTypes().First(t => t.Name == childXml.Name.LocalName && typeof(UIElement).IsAssignableFrom(t));
                var child = (UIElement)Activator.CreateInstance(type);
                element.AddChild(child);
                Build(child, childXml, component);
            }
        }

        static object Convert(string value, Type type)
        {
            if (type == typeof(string)) return value;
            if (type.IsEnum) return Enum.Parse(type, value);
            if (type == typeof(Thickness))
            {
                var parts = value.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                return parts.Length == 1 ? new Thickness(parts[0]) : new Thickness(parts[0], parts[1], parts[2], parts[3]);
            }
            if (type.IsPrimitive) return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            // Attributes of other types, such as a brush written as a colour name, are left unset,
            // whereas Silverlight converts them.
            return null;
        }
    }
}
