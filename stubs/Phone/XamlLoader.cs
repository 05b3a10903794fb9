// Stand-in for the phone platform: the XAML loader behind Application.LoadComponent. It reads a .xaml that the
// app embeds (named by its path) and builds the element tree: element names resolve to stand-in or app types,
// attributes set properties, event attributes hook the component's handler methods, x:Name registers names for
// FindName, {StaticResource} reads page or App resources, and {Binding Path} is read from the item when an
// items control realises its ItemTemplate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows
{
    internal static class XamlLoader
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly string[] DefaultNamespaces = { "System.Windows.Controls", "System.Windows.Shapes", "System.Windows", "System.Windows.Media", "System.Windows.Media.Imaging" };
        private static Assembly appAssembly;

        /// <summary>The app's assembly: the one whose Application subclass was created.</summary>
        internal static Assembly AppAssembly
        {
            get { return appAssembly ?? (Application.Current != null ? Application.Current.GetType().Assembly : null); }
        }

        /// <summary>The name of the resource that a URI names: its path, without "/assembly;component/", a leading '/' or a query.</summary>
        internal static string ResourcePath(Uri uri)
        {
            string path = uri.OriginalString.Replace('\\', '/');
            int query = path.IndexOf('?');
            if (query >= 0)
                path = path.Substring(0, query);
            int component = path.IndexOf(";component/", StringComparison.Ordinal);
            return component >= 0 ? path.Substring(component + ";component/".Length) : path.TrimStart('/');
        }

        internal static XDocument Read(Uri uri, Assembly assembly)
        {
            string path = ResourcePath(uri);
            using (Stream stream = assembly.GetManifestResourceStream(path))
            {
                if (stream == null)
                    throw new InvalidOperationException("No XAML resource " + path + " in " + assembly.GetName().Name);
                return XDocument.Load(stream);
            }
        }

        internal static void Load(object component, Uri uri)
        {
            if (component is Application)
                appAssembly = component.GetType().Assembly;
            XDocument doc = Read(uri, component.GetType().Assembly);
            Dictionary<string, object> names = new Dictionary<string, object>();
            FrameworkElement root = component as FrameworkElement;
            if (root != null)
                root.names = names;
            Fill(component, doc.Root, component, null, names);
        }

        /// <summary>Creates the page that the XAML at the path names with its x:Class.</summary>
        internal static object CreatePage(Uri uri)
        {
            XDocument doc = Read(uri, AppAssembly);
            XAttribute cls = doc.Root.Attribute(X + "Class");
            Type type = AppAssembly.GetType(cls.Value, true);
            try
            {
                return Activator.CreateInstance(type);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        internal static object Build(XElement element, object component, object item, Dictionary<string, object> names)
        {
            Type type = ResolveType(element.Name);
            if (type == typeof(string))
                return element.Value;
            if (type == typeof(DataTemplate))
                return new DataTemplate { Content = element.Elements().FirstOrDefault(), Component = component };
            object obj = Activator.CreateInstance(type);
            if (names == null)
            {
                names = new Dictionary<string, object>();
                FrameworkElement root = obj as FrameworkElement;
                if (root != null)
                    root.names = names;
            }
            Fill(obj, element, component, item, names);
            return obj;
        }

        private static void Fill(object obj, XElement element, object component, object item, Dictionary<string, object> names)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration || attribute.Name == X + "Class" || attribute.Name == X + "Key")
                    continue;
                if (attribute.Name == X + "Name" || (attribute.Name.LocalName == "Name" && attribute.Name.Namespace == XNamespace.None))
                {
                    names[attribute.Value] = obj;
                    FrameworkElement named = obj as FrameworkElement;
                    if (named != null)
                        named.Name = attribute.Value;
                    continue;
                }
                if (attribute.Name.Namespace != XNamespace.None && !attribute.Name.LocalName.Contains("."))
                    continue;
                SetMember(obj, attribute, component, item);
            }
            foreach (XElement child in element.Elements())
            {
                if (child.Name.LocalName.Contains("."))
                {
                    SetPropertyElement(obj, child, component, item, names);
                    continue;
                }
                DependencyObject parent = obj as DependencyObject;
                object value = Build(child, component, item, names);
                if (parent != null)
                    parent.AddChild(value);
                else if (obj is Application)
                    ((Application)obj).Resources[Key(child)] = value;
                FrameworkElement childElement = value as FrameworkElement;
                if (childElement != null && obj is FrameworkElement && childElement.Parent == null)
                    childElement.Parent = (FrameworkElement)obj;
            }
        }

        private static string Key(XElement element)
        {
            XAttribute key = element.Attribute(X + "Key") ?? element.Attribute(X + "Name");
            return key == null ? null : key.Value;
        }

        private static void SetPropertyElement(object obj, XElement property, object component, object item, Dictionary<string, object> names)
        {
            string name = property.Name.LocalName.Substring(property.Name.LocalName.IndexOf('.') + 1);
            PropertyInfo info = obj.GetType().GetProperty(name);
            if (info == null)
                return;
            object current = info.GetValue(obj);
            foreach (XElement child in property.Elements())
            {
                object value = Build(child, component, item, names);
                if (current is IDictionary)
                    ((IDictionary)current)[Key(child)] = value;
                else if (current is IList && !(value is IList))
                    ((IList)current).Add(value);
                else if (info.CanWrite)
                    info.SetValue(obj, value);
            }
        }

        private static void SetMember(object obj, XAttribute attribute, object component, object item)
        {
            string text = attribute.Value;
            object value = text;
            // A {Binding} is read only once here, by plain reflection along the dotted path from
            // the template item, and it is never updated afterwards; with no item the attribute is
            // dropped. Silverlight instead binds against the DataContext and follows change
            // notifications.
            if (text.StartsWith("{Binding", StringComparison.Ordinal))
            {
                if (item == null)
                    return;
                string path = text.Substring("{Binding".Length).TrimEnd('}').Trim();
                if (path.StartsWith("Path=", StringComparison.Ordinal))
                    path = path.Substring("Path=".Length);
                value = item;
                foreach (string part in path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (value == null)
                        break;
                    PropertyInfo p = value.GetType().GetProperty(part);
                    value = p != null ? p.GetValue(value) : value.GetType().GetField(part).GetValue(value);
                }
            }
            else if (text.StartsWith("{StaticResource ", StringComparison.Ordinal))
            {
                string key = text.Substring("{StaticResource ".Length).TrimEnd('}').Trim();
                value = FindResource(obj as FrameworkElement, component, key);
                // A key found nowhere leaves the property unset in this stub, whereas Silverlight
                // stops loading with a parse error when a StaticResource key is missing.
                if (value == null)
                    return;
            }

            string name = attribute.Name.LocalName;
            if (name.Contains("."))
            {
                // An attached property: Owner.Property calls Owner.SetProperty(element, value) where the owner has one.
                int dot = name.IndexOf('.');
                Type owner = FindType(XName.Get(name.Substring(0, dot), attribute.Name.NamespaceName == "" ? Presentation : attribute.Name.NamespaceName));
                MethodInfo setter = owner == null ? null : owner.GetMethod("Set" + name.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static);
                if (setter != null)
                    setter.Invoke(null, new[] { obj, Convert(value, setter.GetParameters()[1].ParameterType) });
                return;
            }

            EventInfo ev = obj.GetType().GetEvent(name);
            if (ev != null)
            {
                MethodInfo handler = component.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (handler == null)
                    throw new InvalidOperationException(component.GetType().Name + " has no handler " + text + " for " + name);
                ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, component, handler));
                return;
            }

            PropertyInfo property = obj.GetType().GetProperty(name);
            if (property != null && property.CanWrite)
            {
                property.SetValue(obj, Convert(value, property.PropertyType));
                return;
            }
            // An attribute that names no property or event is skipped here unless its text matches
            // a handler method on the component, while Silverlight fails to load on an unknown
            // attribute.
            if (component.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null)
                throw new InvalidOperationException(obj.GetType().Name + " has no event " + name);
            // Anything else (layout, fonts, styles) is for drawing, which the stand-in does not do.
        }

        private static object FindResource(FrameworkElement element, object component, string key)
        {
            // While an element's attributes are set, its Parent is not linked yet: Fill links it
            // only after Build returns, and its child resources are added after its attributes. So
            // this walk finds nothing, and only the component root and the App are searched,
            // unlike Silverlight, which also searches the resources of the enclosing elements.
            for (FrameworkElement e = element ?? component as FrameworkElement; e != null; e = e.Parent)
                if (e.Resources.ContainsKey(key))
                    return e.Resources[key];
            FrameworkElement root = component as FrameworkElement;
            if (root != null && root.Resources.ContainsKey(key))
                return root.Resources[key];
            return Application.Current == null ? null : Application.Current.Resources[key];
        }

        private static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying == typeof(string))
                return value.ToString();
            string text = value.ToString();
            if (underlying.IsEnum)
                return Enum.Parse(underlying, text, true);
            if (underlying == typeof(double))
                return text == "Auto" ? double.NaN : double.Parse(text, CultureInfo.InvariantCulture);
            if (underlying == typeof(Thickness))
            {
                double[] v = text.Split(',', ' ').Where(s => s.Length > 0).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                return v.Length == 1 ? new Thickness(v[0]) : v.Length == 2 ? new Thickness(v[0], v[1], v[0], v[1]) : new Thickness(v[0], v[1], v[2], v[3]);
            }
            if (underlying == typeof(Uri))
                return new Uri(text, UriKind.RelativeOrAbsolute);
            if (typeof(ImageSource).IsAssignableFrom(underlying))
                return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            // Every brush attribute gives a fresh SolidColorBrush that ignores the text, unlike
            // Silverlight, which reads the colour or value the text names.
            if (typeof(Brush).IsAssignableFrom(underlying))
                return new SolidColorBrush();
            if (underlying == typeof(Microsoft.Phone.Controls.Maps.CredentialsProvider))
                return new Microsoft.Phone.Controls.Maps.ApplicationIdCredentialsProvider(text);
            if (underlying == typeof(System.Device.Location.GeoCoordinate))
            {
                string[] parts = text.Split(',');
                return new System.Device.Location.GeoCoordinate(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
            }
            FieldInfo named = underlying.GetField(text, BindingFlags.Public | BindingFlags.Static);
            if (named != null)
                return named.GetValue(null);
            ConstructorInfo fromText = underlying.GetConstructor(new[] { typeof(string) });
            if (fromText != null)
                return fromText.Invoke(new object[] { text });
            return System.Convert.ChangeType(text, underlying, CultureInfo.InvariantCulture);
        }

        private static Type ResolveType(XName name)
        {
            Type type = FindType(name);
            if (type == null)
                throw new InvalidOperationException("XAML element " + name + " names no type");
            return type;
        }

        private static Type FindType(XName name)
        {
            string ns = name.NamespaceName;
            string[] candidates;
            if (ns == Presentation)
                candidates = DefaultNamespaces;
            else if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
                candidates = new[] { ns.Substring("clr-namespace:".Length).Split(';')[0] };
            else
                return null;
            Assembly[] assemblies = { typeof(XamlLoader).Assembly, AppAssembly, typeof(string).Assembly };
            foreach (string candidate in candidates)
                foreach (Assembly assembly in assemblies)
                {
                    Type type = assembly == null ? null : assembly.GetType(candidate + "." + name.LocalName);
                    if (type != null)
                        return type;
                }
            return null;
        }

        /// <summary>The element and every element below it.</summary>
        internal static IEnumerable<FrameworkElement> Descendants(FrameworkElement root)
        {
            yield return root;
            foreach (object child in root.LogicalChildren.ToList())
            {
                FrameworkElement element = child as FrameworkElement;
                if (element == null)
                    continue;
                foreach (FrameworkElement e in Descendants(element))
                    yield return e;
            }
        }
    }
}
