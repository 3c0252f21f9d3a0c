// Stand-in of the phone's XAML parser (behind Application.LoadComponent): builds the element tree of an
// embedded .xaml file. Elements come from the default namespace, phone:, shell:, toolkit: and
// clr-namespace: (the app's own controls); attribute values are converted to the property's type;
// {StaticResource} looks in the page, the application, then the phone theme; {Binding Path} is evaluated
// against its Source or the DataContext; events are wired to the component's methods by name.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }

        public XamlParseException(string message, Exception inner) : base(message, inner) { }
    }

    internal static class XamlLoader
    {
        private const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string PresentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        private static readonly string[] DefaultNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes",
            "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Documents"
        };

        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>One load: the component whose methods handle events, its name scope, the elements being built.</summary>
        private class Context
        {
            public object Component;
            public Dictionary<string, object> NameScope = new Dictionary<string, object>();
            public List<object> Stack = new List<object>();
        }

        /// <summary>The embedded .xaml that a URI names: its file name, in the assemblies of the app.</summary>
        internal static XDocument FindXaml(Uri uri, Assembly preferred)
        {
            // The folder and any ;component/ assembly part of the URI are dropped, and the first
            // assembly holding a resource with that bare file name wins. Silverlight resolves the
            // whole component path instead.
            string path = uri.OriginalString.Split('?')[0];
            string file = path.Substring(path.LastIndexOf('/') + 1);
            var assemblies = new List<Assembly>();
            if (preferred != null) assemblies.Add(preferred);
            if (Application.Current != null) assemblies.Add(Application.Current.GetType().Assembly);
            assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());
            foreach (Assembly assembly in assemblies.Distinct())
            {
                if (assembly.IsDynamic) continue;
                Stream stream = assembly.GetManifestResourceStream(file);
                if (stream != null)
                    using (stream) return XDocument.Load(stream);
            }
            return null;
        }

        /// <summary>The class (x:Class) of a page's XAML.</summary>
        internal static Type ClassOf(XDocument xaml)
        {
            XAttribute cls = xaml.Root.Attribute(XName.Get("Class", XamlNs));
            if (cls == null) return null;
            return FindType(cls.Value);
        }

        private static Type FindType(string fullName)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic) continue;
                Type type = assembly.GetType(fullName);
                if (type != null) return type;
            }
            return null;
        }

        internal static void LoadComponent(object component, Uri uri)
        {
            XDocument xaml = FindXaml(uri, component.GetType().Assembly);
            if (xaml == null) throw new XamlParseException("No XAML is embedded for " + uri);
            var context = new Context { Component = component };
            var element = component as FrameworkElement;
            if (element != null) element.NameScope = context.NameScope;
            Fill(component, xaml.Root, context);
        }

        /// <summary>A templated control's default style: the Style for its key in the generic.xaml embedded beside it.</summary>
        internal static Style DefaultStyle(Control control, object key)
        {
            XDocument xaml = FindXaml(new Uri("generic.xaml", UriKind.Relative), control.GetType().Assembly);
            var styles = xaml == null ? null : Build(xaml.Root, new Context { Component = control }) as ResourceDictionary;
            object style = null;
            if (styles != null) styles.TryGetValue(key, out style);
            return style as Style;
        }

        internal static object LoadTemplate(FrameworkTemplate template)
        {
            var context = new Context { Component = template.Owner };
            object built = Build(template.Content, context);
            var element = built as FrameworkElement;
            if (element != null) element.NameScope = context.NameScope;
            return built;
        }

        private static object Build(XElement xml, Context context)
        {
            Type type = ResolveType(xml.Name, xml);
            if (type == null) throw new XamlParseException("Unknown element " + xml.Name.LocalName + " (" + xml.Name.NamespaceName + ")");
            object instance;
            try
            {
                instance = Activator.CreateInstance(type);
            }
            catch (TargetInvocationException e)
            {
                throw new XamlParseException("Could not create " + type.Name + ": " + e.InnerException.Message, e.InnerException);
            }
            var template = instance as FrameworkTemplate;
            if (template != null)
            {
                template.Content = xml.Elements().FirstOrDefault();
                template.Owner = context.Component;
                return instance;
            }
            Fill(instance, xml, context);
            return instance;
        }

        private static void Fill(object instance, XElement xml, Context context)
        {
            context.Stack.Add(instance);
            try
            {
                // Resources first, so that the element's own attributes and children can name them.
                foreach (XElement child in xml.Elements().Where(c => c.Name.LocalName.EndsWith(".Resources")))
                    ApplyPropertyElement(instance, child, context);
                foreach (XAttribute attribute in xml.Attributes())
                    ApplyAttribute(instance, attribute, context);
                foreach (XNode node in xml.Nodes())
                {
                    var child = node as XElement;
                    if (child != null)
                    {
                        if (child.Name.LocalName.EndsWith(".Resources")) continue;
                        if (child.Name.LocalName.Contains('.')) ApplyPropertyElement(instance, child, context);
                        else AddContent(instance, Build(child, context), child);
                        continue;
                    }
                    var text = node as XText;
                    if (text != null && text.Value.Trim().Length > 0) AddContent(instance, text.Value.Trim(), null);
                }
            }
            finally
            {
                context.Stack.RemoveAt(context.Stack.Count - 1);
            }
        }

        private static Type ResolveType(XName name, XElement scope)
        {
            string ns = name.NamespaceName;
            if (ns == PresentationNs || ns == "")
            {
                foreach (string clr in DefaultNamespaces)
                {
                    Type type = typeof(XamlLoader).Assembly.GetType(clr + "." + name.LocalName);
                    if (type != null) return type;
                }
                return null;
            }
            if (ns.StartsWith("clr-namespace:"))
            {
                string clrNs = ns.Substring("clr-namespace:".Length).Split(';')[0];
                return FindType(clrNs + "." + name.LocalName);
            }
            return null;
        }

        private static Type ResolveTypeName(string qualified, XElement scope)
        {
            int colon = qualified.IndexOf(':');
            if (colon < 0) return ResolveType(XName.Get(qualified, PresentationNs), scope);
            XNamespace ns = scope.GetNamespaceOfPrefix(qualified.Substring(0, colon));
            return ns == null ? null : ResolveType(ns + qualified.Substring(colon + 1), scope);
        }

        private static void ApplyAttribute(object instance, XAttribute attribute, Context context)
        {
            if (attribute.IsNamespaceDeclaration) return;
            XElement owner = attribute.Parent;
            string ns = attribute.Name.NamespaceName;
            string name = attribute.Name.LocalName;
            if (ns == XamlNs)
            {
                if (name == "Name") SetName(instance, attribute.Value, context);
                return;
            }
            if (ns != "" && !ns.StartsWith("clr-namespace:") && ns != PresentationNs) return; // design-time (d:, mc:)
            if (name == "Name" && ns == "")
            {
                SetName(instance, attribute.Value, context);
                return;
            }

            if (name.Contains('.'))
            {
                // Attached property: Grid.Row, Canvas.Left, Storyboard.TargetName, shell:SystemTray.IsVisible …
                string[] parts = name.Split('.');
                Type ownerType = ns == "" ? ResolveType(XName.Get(parts[0], PresentationNs), owner) : ResolveType(XName.Get(parts[0], ns), owner);
                FieldInfo field = ownerType == null ? null : ownerType.GetField(parts[1] + "Property", BindingFlags.Public | BindingFlags.Static);
                var target = instance as DependencyObject;
                if (field != null && target != null)
                {
                    var dp = (DependencyProperty)field.GetValue(null);
                    target.SetValue(dp, ConvertValue(Evaluate(attribute.Value, context, owner), dp.PropertyType, owner));
                }
                else if (target != null)
                {
                    target.XamlValues[name] = attribute.Value;
                }
                return;
            }

            Type type = instance.GetType();
            EventInfo evt = type.GetEvent(name);
            if (evt != null)
            {
                MethodInfo handler = context.Component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (handler == null) throw new XamlParseException("No method " + attribute.Value + " on " + context.Component.GetType().Name + " for the event " + name);
                evt.AddEventHandler(instance, Delegate.CreateDelegate(evt.EventHandlerType, context.Component, handler));
                return;
            }

            PropertyInfo property = FindProperty(type, name);
            object value = Evaluate(attribute.Value, context, owner);
            if (value is Binding)
            {
                var element = instance as FrameworkElement;
                if (element != null && property != null)
                {
                    if (element.Bindings == null) element.Bindings = new List<KeyValuePair<PropertyInfo, Binding>>();
                    element.Bindings.Add(new KeyValuePair<PropertyInfo, Binding>(property, (Binding)value));
                    UpdateBindings(element);
                }
                return;
            }
            if (property != null && property.CanWrite)
            {
                property.SetValue(instance, ConvertValue(value, property.PropertyType, owner));
                return;
            }
            // An attribute that names no writable property is kept in XamlValues and parsing goes
            // on, whereas Silverlight raises a XamlParseException for an unknown attribute.
            var dependencyObject = instance as DependencyObject;
            if (dependencyObject != null) dependencyObject.XamlValues[name] = value;
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            // The most derived declaration (a property hidden with 'new' appears twice).
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        private static void SetName(object instance, string name, Context context)
        {
            context.NameScope[name] = instance;
            PropertyInfo property = FindProperty(instance.GetType(), "Name");
            if (property != null && property.CanWrite && property.PropertyType == typeof(string)) property.SetValue(instance, name);
        }

        private static void ApplyPropertyElement(object instance, XElement xml, Context context)
        {
            string propertyName = xml.Name.LocalName.Substring(xml.Name.LocalName.IndexOf('.') + 1);
            PropertyInfo property = FindProperty(instance.GetType(), propertyName);
            List<object> children = xml.Elements().Select(c => Build(c, context)).ToList();
            if (property == null)
            {
                var target = instance as DependencyObject;
                if (target != null) target.XamlValues[propertyName] = children.Count == 1 ? children[0] : children;
                return;
            }
            object current = property.CanRead ? property.GetValue(instance) : null;
            if (current is ResourceDictionary)
            {
                foreach (var pair in xml.Elements().Zip(children, (x, o) => new { x, o }))
                    AddResource((ResourceDictionary)current, pair.o, pair.x, instance);
                return;
            }
            if (current is IList && !(children.Count == 1 && property.PropertyType.IsInstanceOfType(children[0]) && property.CanWrite))
            {
                foreach (object child in children) ((IList)current).Add(child);
                return;
            }
            if (children.Count > 0 && property.CanWrite) property.SetValue(instance, ConvertValue(children[0], property.PropertyType, xml));
        }

        private static void AddResource(ResourceDictionary dictionary, object value, XElement xml, object owner)
        {
            XAttribute key = xml.Attribute(XName.Get("Key", XamlNs)) ?? xml.Attribute(XName.Get("Name", XamlNs));
            var storyboard = value as Storyboard;
            if (storyboard != null) storyboard.Owner = owner as FrameworkElement;
            if (key != null) dictionary[key.Value] = value;
            else if (value is Style) dictionary[((Style)value).TargetType] = value;
        }

        private static void AddContent(object instance, object child, XElement xml)
        {
            var dictionary = instance as ResourceDictionary;
            if (dictionary != null)
            {
                AddResource(dictionary, child, xml, null);
                return;
            }
            var attribute = (ContentPropertyAttribute)Attribute.GetCustomAttribute(instance.GetType(), typeof(ContentPropertyAttribute), true);
            if (attribute == null)
            {
                var list = instance as IList;
                if (list != null)
                {
                    list.Add(child);
                    return;
                }
                throw new XamlParseException(instance.GetType().Name + " takes no content");
            }
            PropertyInfo property = FindProperty(instance.GetType(), attribute.Name);
            object current = property.GetValue(instance);
            if (current is IList && !property.CanWrite)
            {
                ((IList)current).Add(child);
                return;
            }
            if (current is IList && !(child is IList) && !property.PropertyType.IsInstanceOfType(child))
            {
                ((IList)current).Add(child);
                return;
            }
            property.SetValue(instance, ConvertValue(child, property.PropertyType, xml));
        }

        /// <summary>A markup extension's value, or the text itself.</summary>
        private static object Evaluate(string text, Context context, XElement scope)
        {
            string trimmed = text.Trim();
            // A value starting with the {} escape is returned whole, braces included. Silverlight
            // strips the leading {} and keeps only the rest as literal text.
            if (!trimmed.StartsWith("{") || trimmed.StartsWith("{}")) return text;
            string inner = trimmed.Substring(1, trimmed.Length - 2).Trim();
            string kind = inner.Split(new[] { ' ', ',' }, 2)[0];
            string rest = inner.Length > kind.Length ? inner.Substring(kind.Length).Trim() : "";
            switch (kind)
            {
                case "StaticResource":
                    return FindResource(context, rest);
                case "Binding":
                    return ParseBinding(rest, context);
                case "x:Null":
                    return null;
                // TemplateBinding gives null here, so ConvertValue turns it into the default of
                // the property's type. In Silverlight it binds to the same property of the
                // templated control.
                case "TemplateBinding":
                    return null;
                default:
                    throw new XamlParseException("Unknown markup extension " + kind);
            }
        }

        private static Binding ParseBinding(string text, Context context)
        {
            var binding = new Binding();
            // Only Path, Source and Mode are read; keys such as Converter, ElementName,
            // RelativeSource or FallbackValue are dropped, though Silverlight applies them.
            foreach (string part in SplitTopLevel(text))
            {
                int eq = part.IndexOf('=');
                if (eq < 0)
                {
                    if (part.Length > 0) binding.Path = new PropertyPath(part);
                    continue;
                }
                string key = part.Substring(0, eq).Trim();
                string value = part.Substring(eq + 1).Trim();
                if (key == "Path") binding.Path = new PropertyPath(value);
                else if (key == "Source") binding.Source = Evaluate(value, context, null);
                else if (key == "Mode") binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), value);
            }
            return binding;
        }

        private static IEnumerable<string> SplitTopLevel(string text)
        {
            int depth = 0, start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '{') depth++;
                else if (text[i] == '}') depth--;
                else if (text[i] == ',' && depth == 0)
                {
                    yield return text.Substring(start, i - start).Trim();
                    start = i + 1;
                }
            }
            yield return text.Substring(start).Trim();
        }

        private static object FindResource(Context context, string key)
        {
            for (int i = context.Stack.Count - 1; i >= 0; i--)
            {
                var element = context.Stack[i] as FrameworkElement;
                if (element != null && element.HasResources && element.Resources.ContainsKey(key)) return element.Resources[key];
                var app = context.Stack[i] as Application;
                if (app != null && app.Resources.ContainsKey(key)) return app.Resources[key];
            }
            return FindResource(null, key, null);
        }

        /// <summary>A resource by key: the elements from <paramref name="start"/> up, the application, then the phone theme.</summary>
        internal static object FindResource(DependencyObject start, string key, ResourceDictionary skip)
        {
            for (DependencyObject element = start; element != null; element = VisualTreeHelper.GetParent(element))
            {
                var fe = element as FrameworkElement;
                if (fe != null && fe.HasResources && fe.Resources != skip && fe.Resources.ContainsKey(key)) return fe.Resources[key];
            }
            if (Application.Current != null && Application.Current.Resources != skip && Application.Current.Resources.ContainsKey(key))
                return Application.Current.Resources[key];
            object themed;
            if (key != null && Theme.Resources.TryGetValue(key, out themed)) return themed;
            throw new XamlParseException("Cannot find a resource with the key " + key);
        }

        /// <summary>Sets each bound property of the element and of the elements below it.</summary>
        internal static void UpdateBindings(FrameworkElement element)
        {
            if (element.Bindings != null)
            {
                foreach (var pair in element.Bindings)
                {
                    object source = pair.Value.Source ?? element.DataContext;
                    if (source == null) continue;
                    object value = source;
                    if (pair.Value.Path != null)
                        foreach (string step in pair.Value.Path.Path.Split('.'))
                        {
                            if (value == null || step.Length == 0) break;
                            PropertyInfo p = value.GetType().GetProperty(step);
                            value = p == null ? null : p.GetValue(value);
                        }
                    // The value is read by reflection once for each UpdateBindings call: later
                    // changes to the source are not followed and TwoWay writes nothing back. A
                    // Silverlight binding listens for change notifications instead.
                    pair.Key.SetValue(element, ConvertValue(value, pair.Key.PropertyType, null));
                }
            }
            foreach (UIElement child in element.TreeChildren())
            {
                var fe = child as FrameworkElement;
                if (fe != null) UpdateBindings(fe);
            }
        }

        internal static void ApplyStyle(FrameworkElement element, Style style)
        {
            if (style == null) return;
            ApplyStyle(element, style.BasedOn);
            foreach (Setter setter in style.Setters)
            {
                PropertyInfo property = FindProperty(element.GetType(), setter.Property);
                // A setter overwrites whatever the property already holds, even a value set
                // directly on the element, while in Silverlight a local value takes precedence
                // over the style.
                if (property != null && property.CanWrite) property.SetValue(element, ConvertValue(setter.Value, property.PropertyType, null));
            }
        }

        /// <summary>Converts a XAML text (or an object) to the type a property takes.</summary>
        internal static object ConvertValue(object value, Type type, XElement scope)
        {
            if (value == null) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null) type = underlying;
            var text = value as string;
            if (text == null)
            {
                if (value is Color && typeof(Brush).IsAssignableFrom(type)) return new SolidColorBrush((Color)value);
                if (type == typeof(string)) return Convert.ToString(value, Invariant);
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type)) return Convert.ChangeType(value, type, Invariant);
                return value;
            }
            text = text.Trim();
            if (type == typeof(string) || type == typeof(object)) return value;
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(bool)) return bool.Parse(text);
            if (type == typeof(int)) return int.Parse(text, Invariant);
            if (type == typeof(double))
            {
                if (text == "Auto") return double.NaN;
                if (text == "Infinity") return double.PositiveInfinity;
                return double.Parse(text, Invariant);
            }
            if (type == typeof(Thickness))
            {
                double[] n = Numbers(text);
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(Point))
            {
                double[] n = Numbers(text);
                return new Point(n[0], n[1]);
            }
            if (type == typeof(GridLength))
            {
                if (text == "Auto") return GridLength.Auto;
                if (text.EndsWith("*")) return new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), Invariant), GridUnitType.Star);
                return new GridLength(double.Parse(text, Invariant));
            }
            if (type == typeof(Color)) return Color.Parse(text);
            if (type == typeof(Brush) || type == typeof(SolidColorBrush)) return new SolidColorBrush(Color.Parse(text));
            if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(ImageSource) || type == typeof(BitmapImage) || type == typeof(BitmapSource))
                return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            if (type == typeof(FontFamily)) return new FontFamily(text);
            if (type == typeof(FontWeight)) return typeof(FontWeights).GetProperty(text).GetValue(null);
            if (type == typeof(PropertyPath)) return new PropertyPath(text);
            // The path markup is kept as text and never parsed into figures, unlike Silverlight,
            // which builds a geometry from it.
            if (type == typeof(Geometry)) return new Geometry { Data = text };
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(text, Invariant);
            if (type == typeof(Duration)) return text == "Automatic" ? Duration.Automatic : new Duration(TimeSpan.Parse(text, Invariant));
            if (type == typeof(KeyTime)) return KeyTime.FromTimeSpan(TimeSpan.Parse(text, Invariant));
            // Only "Forever" and count forms such as "3x" are read here. A duration form such as
            // "0:0:5", which Silverlight accepts, fails in double.Parse.
            if (type == typeof(RepeatBehavior))
                return text == "Forever" ? RepeatBehavior.Forever : new RepeatBehavior(double.Parse(text.TrimEnd('x'), Invariant));
            if (type == typeof(Type)) return ResolveTypeName(text, scope);
            // The text is ignored and the InputScope gets no names, whereas Silverlight turns a
            // value such as "Number" into an InputScope holding that InputScopeName.
            if (type == typeof(Input.InputScope)) return new Input.InputScope();
            throw new XamlParseException("Cannot convert '" + text + "' to " + type.Name);
        }

        private static double[] Numbers(string text)
        {
            return text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, Invariant)).ToArray();
        }
    }
}

namespace System.Windows.Data
{
    public enum BindingMode { OneWay, OneTime, TwoWay }

    public class Binding
    {
        public Binding()
        {
        }

        public Binding(string path)
        {
            Path = new PropertyPath(path);
        }

        public PropertyPath Path { get; set; }
        public object Source { get; set; }
        public BindingMode Mode { get; set; }
    }
}
