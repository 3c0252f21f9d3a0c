// Stand-in of Silverlight's element base classes (System.Windows UIElement, FrameworkElement and their
// value types): elements keep their properties, parent, names, resources and events; nothing is drawn,
// and layout gives each element its set size (480 x 800 for the phone's screen).
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public enum HorizontalAlignment { Left, Center, Right, Stretch }

    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    public enum TextWrapping { NoWrap, Wrap }

    public struct Thickness
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength) { }

        public Thickness(double left, double top, double right, double bottom) : this()
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    public struct Point
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point(double x, double y) : this()
        {
            X = x;
            Y = y;
        }
    }

    public struct Size
    {
        public double Width { get; set; }
        public double Height { get; set; }

        public Size(double width, double height) : this()
        {
            Width = width;
            Height = height;
        }
    }

    public struct Rect
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public Rect(double x, double y, double width, double height) : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public Rect(Point location, Size size) : this(location.X, location.Y, size.Width, size.Height) { }
    }

    public enum GridUnitType { Auto, Pixel, Star }

    public struct GridLength
    {
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }

        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }

        public GridLength(double value, GridUnitType type) : this()
        {
            Value = value;
            GridUnitType = type;
        }

        public static GridLength Auto
        {
            get { return new GridLength(1, GridUnitType.Auto); }
        }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class PropertyPath
    {
        public string Path { get; private set; }

        /// <summary>
        /// pathParameters are ignored here; Silverlight uses them to fill the (0), (1) placeholders
        /// of an indexed path.
        /// </summary>
        public PropertyPath(string path, params object[] pathParameters)
        {
            Path = path;
        }

        public PropertyPath(DependencyProperty parameter) : this(parameter.Name)
        {
        }
    }

    public class Setter
    {
        /// <summary>
        /// Property is the property's name here, not a DependencyProperty as in Silverlight.
        /// </summary>
        public string Property { get; set; }
        public object Value { get; set; }
    }

    [Markup.ContentProperty("Setters")]
    public class Style
    {
        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }
        public List<Setter> Setters { get; private set; }

        public Style()
        {
            Setters = new List<Setter>();
        }

        public Style(Type targetType) : this()
        {
            TargetType = targetType;
        }
    }

    public class FrameworkTemplate : DependencyObject
    {
        /// <summary>The template's XAML, built anew by each LoadContent.</summary>
        internal Xml.Linq.XElement Content { get; set; }
        internal Dictionary<string, string> Namespaces { get; set; }
        internal object Owner { get; set; }

        internal DependencyObject Build()
        {
            return Content == null ? null : (DependencyObject)Markup.XamlLoader.LoadTemplate(this);
        }
    }

    public class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent()
        {
            return Build();
        }
    }

    public class UIElement : DependencyObject
    {
        private Visibility visibility;
        private double opacity = 1;

        public Visibility Visibility
        {
            get { return visibility; }
            set { visibility = value; }
        }

        public double Opacity
        {
            get { return opacity; }
            set { opacity = value; }
        }

        public Transform RenderTransform { get; set; }
        public Point RenderTransformOrigin { get; set; }
        public bool IsHitTestVisible { get; set; }
        public Size RenderSize { get; internal set; }
        public Size DesiredSize { get; internal set; }
        public Geometry Clip { get; set; }

        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;
        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;
        public event KeyEventHandler KeyDown;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseLeave;

        public UIElement()
        {
            IsHitTestVisible = true;
        }

        /// <summary>
        /// Measure here takes the set Width and Height, else the whole available size, and an
        /// infinite size gives 0; it ignores Margin, the Min and Max sizes and any children, which
        /// Silverlight takes into account. Example: Width unset, Height 100, available 480 x
        /// infinity gives DesiredSize 480 x 100; with Height unset too it gives 480 x 0.
        /// </summary>
        public virtual void Measure(Size availableSize)
        {
            var fe = this as FrameworkElement;
            double w = fe != null && !double.IsNaN(fe.Width) ? fe.Width : availableSize.Width;
            double h = fe != null && !double.IsNaN(fe.Height) ? fe.Height : availableSize.Height;
            DesiredSize = new Size(double.IsInfinity(w) ? 0 : w, double.IsInfinity(h) ? 0 : h);
        }

        public virtual void Arrange(Rect finalRect)
        {
            // RenderSize takes the whole final rectangle here; Silverlight first removes the
            // Margin and sizes the element by its alignment within what remains.
            RenderSize = new Size(finalRect.Width, finalRect.Height);
        }

        /// <summary>
        /// Does nothing in this stub; in Silverlight it runs any pending measure and arrange passes
        /// at once.
        /// </summary>
        public void UpdateLayout()
        {
        }

        /// <summary>Nothing is laid out on a screen: the transform leaves bounds as they are.</summary>
        public GeneralTransform TransformToVisual(UIElement visual)
        {
            return new GeneralTransform();
        }

        /// <summary>
        /// Host: a touch on this element. As on the phone, the finger raises MouseLeftButtonDown,
        /// ManipulationStarted, MouseLeftButtonUp and ManipulationCompleted, then Tap; each runs up through
        /// the parents until one handles it.
        /// </summary>
        public void RaiseTap()
        {
            Bubble(e => Mouse(e.MouseLeftButtonDown), new MouseButtonEventArgs { OriginalSource = this }, a => a.Handled);
            Bubble(e => e.ManipulationStarted, new ManipulationStartedEventArgs { OriginalSource = this }, a => a.Handled);
            Bubble(e => Mouse(e.MouseLeftButtonUp), new MouseButtonEventArgs { OriginalSource = this }, a => a.Handled);
            Bubble(e => e.ManipulationCompleted, new ManipulationCompletedEventArgs
            {
                OriginalSource = this,
                TotalManipulation = new ManipulationDelta { Translation = new Point(), Scale = new Point(1, 1) },
                FinalVelocities = new ManipulationVelocities()
            }, a => a.Handled);
            Bubble(e => e.Tap, new GestureEventArgs { OriginalSource = this }, a => a.Handled);
            OnTapped();
        }

        private static EventHandler<MouseButtonEventArgs> Mouse(MouseButtonEventHandler handler)
        {
            return handler == null ? null : new EventHandler<MouseButtonEventArgs>(handler);
        }

        /// <summary>Host: the user puts the caret in this element, types, and leaves it.</summary>
        public void RaiseFocusChange(bool got)
        {
            // GotFocus and LostFocus reach only this element here; in Silverlight they are routed
            // events that bubble up through the parents.
            RoutedEventHandler handler = got ? GotFocus : LostFocus;
            if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
        }

        /// <summary>Whether this element does anything with a touch itself: its own touch handlers, or a control's press.</summary>
        internal bool TakesTouch
        {
            get
            {
                return Tap != null || ManipulationStarted != null || ManipulationCompleted != null || MouseLeftButtonDown != null || MouseLeftButtonUp != null ||
                    GetType().GetMethod("OnTapped", Reflection.BindingFlags.Instance | Reflection.BindingFlags.NonPublic).DeclaringType != typeof(UIElement);
            }
        }

        /// <summary>What a tap does beside the Tap event (a button's Click, a check box's toggle).</summary>
        internal virtual void OnTapped()
        {
        }

        /// <summary>Host: a swipe over this element, raising the three manipulation events.</summary>
        public void RaiseSwipe(double dx, double dy)
        {
            var translation = new Point(dx, dy);
            Bubble(e => e.ManipulationStarted, new ManipulationStartedEventArgs { OriginalSource = this }, a => a.Handled);
            Bubble(e => e.ManipulationDelta, new ManipulationDeltaEventArgs
            {
                OriginalSource = this,
                DeltaManipulation = new ManipulationDelta { Translation = translation, Scale = new Point(1, 1) },
                CumulativeManipulation = new ManipulationDelta { Translation = translation, Scale = new Point(1, 1) }
            }, a => a.Handled);
            Bubble(e => e.ManipulationCompleted, new ManipulationCompletedEventArgs
            {
                OriginalSource = this,
                TotalManipulation = new ManipulationDelta { Translation = translation, Scale = new Point(1, 1) },
                FinalVelocities = new ManipulationVelocities { LinearVelocity = new Point(dx * 10, dy * 10) },
                IsInertial = true
            }, a => a.Handled);
        }

        private void Bubble<T>(Func<UIElement, EventHandler<T>> handlerOf, T args, Func<T, bool> handled)
        {
            for (DependencyObject element = this; element != null; element = VisualTreeHelper.GetParent(element))
            {
                var ui = element as UIElement;
                if (ui == null) continue;
                EventHandler<T> handler = handlerOf(ui);
                if (handler != null) handler(ui, args);
                if (handled(args)) break;
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        /// <summary>Names Height for animations; Height itself is a plain property.</summary>
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), null);

        private object dataContext;
        private bool dataContextSet;
        private ResourceDictionary resources;
        private Style style;

        /// <summary>Names registered by the XAML this element was loaded from.</summary>
        internal Dictionary<string, object> NameScope;

        /// <summary>{Binding} values of this element: the property and its binding.</summary>
        internal List<KeyValuePair<Reflection.PropertyInfo, Binding>> Bindings;

        internal bool IsLoaded;

        public string Name { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double MinWidth { get; set; }
        public double MinHeight { get; set; }
        public double MaxWidth { get; set; }
        public double MaxHeight { get; set; }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public object Tag { get; set; }
        public DependencyObject Parent { get; internal set; }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;

        public FrameworkElement()
        {
            Width = double.NaN;
            Height = double.NaN;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
            MaxWidth = double.PositiveInfinity;
            MaxHeight = double.PositiveInfinity;
        }

        public double ActualWidth
        {
            // A set Width is returned even before any layout here; Silverlight gives 0 until the
            // element has been laid out, and then the size layout gave it.
            get { return !double.IsNaN(Width) ? Width : RenderSize.Width; }
        }

        public double ActualHeight
        {
            get { return !double.IsNaN(Height) ? Height : RenderSize.Height; }
        }

        public object DataContext
        {
            get
            {
                if (dataContextSet) return dataContext;
                var parent = Parent as FrameworkElement;
                return parent == null ? null : parent.DataContext;
            }
            set
            {
                dataContext = value;
                dataContextSet = true;
                Markup.XamlLoader.UpdateBindings(this);
            }
        }

        public ResourceDictionary Resources
        {
            get
            {
                if (resources == null) resources = new ResourceDictionary { Owner = this };
                return resources;
            }
            set
            {
                resources = value;
                resources.Owner = this;
            }
        }

        internal bool HasResources
        {
            get { return resources != null; }
        }

        public Style Style
        {
            get { return style; }
            set
            {
                style = value;
                Markup.XamlLoader.ApplyStyle(this, value);
            }
        }

        /// <summary>Sets the property once, to the binding's value now.</summary>
        public void SetBinding(DependencyProperty dp, Binding binding)
        {
            object source = binding.Source ?? DataContext;
            // The path is read as a single property name on the source, so a dotted path such as
            // A.B is not followed as Silverlight would follow it.
            SetValue(dp, source == null ? null : source.GetType().GetProperty(binding.Path.Path).GetValue(source));
        }

        public object FindName(string name)
        {
            for (DependencyObject element = this; element != null; element = VisualTreeHelper.GetParent(element))
            {
                var fe = element as FrameworkElement;
                object found;
                if (fe != null && fe.NameScope != null && fe.NameScope.TryGetValue(name, out found))
                    return found;
            }
            return null;
        }

        /// <summary>The element's children in the tree (panel children, content, items).</summary>
        internal virtual IEnumerable<UIElement> TreeChildren()
        {
            yield break;
        }

        internal void Adopt(object child)
        {
            var element = child as FrameworkElement;
            if (element == null) return;
            element.Parent = this;
            if (IsLoaded && !element.IsLoaded) element.RaiseLoaded();
        }

        internal void Disown(object child)
        {
            var element = child as FrameworkElement;
            if (element == null || element.Parent != this) return;
            element.Parent = null;
            if (element.IsLoaded) element.RaiseUnloaded();
        }

        internal void RaiseLoaded()
        {
            IsLoaded = true;
            Markup.XamlLoader.UpdateBindings(this);
            OnLoaded();
            if (Loaded != null) Loaded(this, new RoutedEventArgs { OriginalSource = this });
            foreach (UIElement child in new List<UIElement>(TreeChildren()))
            {
                var fe = child as FrameworkElement;
                if (fe != null && !fe.IsLoaded) fe.RaiseLoaded();
            }
        }

        internal virtual void OnLoaded()
        {
        }

        internal void RaiseUnloaded()
        {
            IsLoaded = false;
            foreach (UIElement child in new List<UIElement>(TreeChildren()))
            {
                var fe = child as FrameworkElement;
                if (fe != null && fe.IsLoaded) fe.RaiseUnloaded();
            }
            if (Unloaded != null) Unloaded(this, new RoutedEventArgs { OriginalSource = this });
        }

        public override void Arrange(Rect finalRect)
        {
            base.Arrange(finalRect);
        }
    }


    public class ResourceDictionary : Dictionary<object, object>
    {
        internal FrameworkElement Owner { get; set; }

        /// <summary>A key not held here is looked up in the parents' resources, the application's, then the phone theme's.</summary>
        public new object this[object key]
        {
            // Falling back to the parents, the application and the theme is this stub's own
            // behaviour; Silverlight's indexer searches only this dictionary and its merged
            // dictionaries.
            get
            {
                object value;
                if (TryGetValue(key, out value)) return value;
                return Markup.XamlLoader.FindResource(Owner == null ? null : VisualTreeHelper.GetParent(Owner), key as string, this);
            }
            set { base[key] = value; }
        }
    }

}

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        /// <summary>The app never runs in a designer here.</summary>
        public static bool IsInDesignTool { get { return false; } }
    }
}
