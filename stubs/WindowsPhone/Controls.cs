// Stand-in of System.Windows.Controls and System.Windows.Shapes: the controls that the app's XAML and
// code use, keeping their state (text, content, check state, children, items) and raising their events
// when the host touches them. Nothing is drawn.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }

    /// <summary>A child list that makes its owner the parent of what it holds.</summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            owner.Adopt(item);
        }

        protected override void RemoveItem(int index)
        {
            UIElement item = this[index];
            base.RemoveItem(index);
            owner.Disown(item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            owner.Disown(this[index]);
            base.SetItem(index, item);
            owner.Adopt(item);
        }

        protected override void ClearItems()
        {
            var old = new List<UIElement>(this);
            base.ClearItems();
            foreach (UIElement item in old) owner.Disown(item);
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }

        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        internal override IEnumerable<UIElement> TreeChildren()
        {
            return Children;
        }
    }

    public class RowDefinition : DependencyObject
    {
        public GridLength Height { get; set; }
    }

    public class ColumnDefinition : DependencyObject
    {
        public GridLength Width { get; set; }
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), new PropertyMetadata(0));
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), new PropertyMetadata(0));
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        public List<RowDefinition> RowDefinitions { get; private set; }
        public List<ColumnDefinition> ColumnDefinitions { get; private set; }

        public Grid()
        {
            RowDefinitions = new List<RowDefinition>();
            ColumnDefinitions = new List<ColumnDefinition>();
        }

        public static void SetRow(FrameworkElement element, int value) { element.SetValue(RowProperty, value); }
        public static int GetRow(FrameworkElement element) { return (int)element.GetValue(RowProperty); }
        public static void SetColumn(FrameworkElement element, int value) { element.SetValue(ColumnProperty, value); }
        public static int GetColumn(FrameworkElement element) { return (int)element.GetValue(ColumnProperty); }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));

        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
        public static double GetLeft(UIElement element) { return (double)element.GetValue(LeftProperty); }
        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
        public static double GetTop(UIElement element) { return (double)element.GetValue(TopProperty); }
    }

    public class Control : FrameworkElement
    {
        private bool isEnabled = true;

        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }
        public double FontSize { get; set; }
        public FontFamily FontFamily { get; set; }
        public FontWeight FontWeight { get; set; }
        public HorizontalAlignment HorizontalContentAlignment { get; set; }
        public VerticalAlignment VerticalContentAlignment { get; set; }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                // Only this control's own flag counts: unlike Silverlight, disabling a parent does
                // not make its children report IsEnabled as false here.
                if (isEnabled == value) return;
                isEnabled = value;
                if (IsEnabledChanged != null) IsEnabledChanged(this, new DependencyPropertyChangedEventArgs { NewValue = value, OldValue = !value });
            }
        }

        public event DependencyPropertyChangedEventHandler IsEnabledChanged;

        public bool Focus()
        {
            // Always gives true and moves no focus, unlike Silverlight, which returns false when
            // the control cannot take focus, for example when it is disabled.
            return true;
        }

        private FrameworkElement templateRoot;

        protected object DefaultStyleKey { get; set; }
        public ControlTemplate Template { get; set; }

        /// <summary>Builds the template (by default the Template of the generic.xaml style for DefaultStyleKey), then OnApplyTemplate.</summary>
        public bool ApplyTemplate()
        {
            if (templateRoot != null) return false;
            if (Template == null && DefaultStyleKey != null) Markup.XamlLoader.ApplyStyle(this, Markup.XamlLoader.DefaultStyle(this, DefaultStyleKey));
            templateRoot = Template == null ? null : Template.Build() as FrameworkElement;
            if (templateRoot == null) return false;
            Adopt(templateRoot);
            OnApplyTemplate();
            return true;
        }

        public virtual void OnApplyTemplate()
        {
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            object child = null;
            if (templateRoot != null) templateRoot.NameScope.TryGetValue(childName, out child);
            return child as DependencyObject;
        }

        /// <summary>As on the phone, the template is applied before the control is loaded.</summary>
        internal override void OnLoaded()
        {
            ApplyTemplate();
        }

        internal override IEnumerable<UIElement> TreeChildren()
        {
            if (templateRoot != null) yield return templateRoot;
        }
    }

    public class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get { return content; }
            set
            {
                if (ReferenceEquals(content, value)) return;
                Disown(content);
                content = value;
                Adopt(content);
            }
        }

        internal override IEnumerable<UIElement> TreeChildren()
        {
            var element = content as UIElement;
            if (element != null) yield return element;
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        private UIElement content;

        public UIElement Content
        {
            get { return content; }
            set
            {
                Disown(content);
                content = value;
                Adopt(content);
            }
        }

        internal override IEnumerable<UIElement> TreeChildren()
        {
            if (content != null) yield return content;
        }
    }

    public class Button : ButtonBase
    {
    }

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }
    }

    public class CheckBox : ToggleButton
    {
    }

    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }

        protected override void OnToggle()
        {
            // Only RadioButtons in the same parent Panel with an equal GroupName are unchecked.
            // Silverlight unchecks buttons with the same GroupName anywhere under the same root,
            // and groups buttons without a GroupName by parent.
            var panel = Parent as Panel;
            if (panel != null)
                foreach (UIElement sibling in panel.Children)
                {
                    var radio = sibling as RadioButton;
                    if (radio != null && radio != this && radio.GroupName == GroupName) radio.IsChecked = false;
                }
            IsChecked = true;
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        public Brush Foreground { get; set; }
        public double FontSize { get; set; }
        public FontFamily FontFamily { get; set; }
        public FontWeight FontWeight { get; set; }
        public TextWrapping TextWrapping { get; set; }

        public TextBlock()
        {
            Text = "";
        }
    }

    public class TextBox : Control
    {
        private string text = "";

        public string Text
        {
            get { return text; }
            set
            {
                text = value ?? "";
                // TextChanged is raised on every set, even when the text stays the same, while
                // Silverlight raises it only when the text really changes.
                if (TextChanged != null) TextChanged(this, new TextChangedEventArgs { OriginalSource = this });
            }
        }

        public TextWrapping TextWrapping { get; set; }
        public bool IsReadOnly { get; set; }
        public int MaxLength { get; set; }
        public Input.InputScope InputScope { get; set; }

        public event TextChangedEventHandler TextChanged;

        /// <summary>
        /// Selects nothing and ignores both arguments, unlike Silverlight, which sets
        /// SelectionStart and SelectionLength from them.
        /// </summary>
        public void Select(int start, int length)
        {
        }
    }

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }

        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        private UIElement child;

        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }

        public UIElement Child
        {
            get { return child; }
            set
            {
                Disown(child);
                child = value;
                Adopt(child);
            }
        }

        internal override IEnumerable<UIElement> TreeChildren()
        {
            if (child != null) yield return child;
        }
    }

    public class ScrollViewer : ContentControl
    {
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
    }

    public class ProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
        public double Value { get; set; }
        public double Maximum { get; set; }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        private readonly List<UIElement> containers = new List<UIElement>();
        private IEnumerable itemsSource;
        private DataTemplate itemTemplate;

        public ObservableCollection<object> Items { get; private set; }

        public DataTemplate ItemTemplate
        {
            get { return itemTemplate; }
            set
            {
                itemTemplate = value;
                Regenerate();
            }
        }

        public ItemsControl()
        {
            Items = new ObservableCollection<object>();
            Items.CollectionChanged += (s, e) => Regenerate();
        }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                var old = itemsSource as INotifyCollectionChanged;
                if (old != null) old.CollectionChanged -= OnSourceChanged;
                itemsSource = value;
                var current = itemsSource as INotifyCollectionChanged;
                if (current != null) current.CollectionChanged += OnSourceChanged;
                Regenerate();
            }
        }

        /// <summary>The items shown: ItemsSource when set, else Items.</summary>
        internal IEnumerable ShownItems
        {
            // ItemsSource simply takes over from Items here. Silverlight instead throws when
            // ItemsSource is set while Items has entries, and bars changes to Items while
            // ItemsSource is in use.
            get { return itemsSource ?? Items; }
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Regenerate();
        }

        /// <summary>Each item is shown as itself when it is an element, else through ItemTemplate with the item as its DataContext.</summary>
        private void Regenerate()
        {
            foreach (UIElement old in containers) Disown(old);
            containers.Clear();
            foreach (object item in ShownItems)
            {
                var element = item as UIElement;
                if (element == null && ItemTemplate != null)
                {
                    var built = ItemTemplate.LoadContent() as FrameworkElement;
                    if (built != null) built.DataContext = item;
                    element = built;
                }
                if (element == null) element = new TextBlock { Text = Convert.ToString(item), DataContext = item };
                containers.Add(element);
                Adopt(element);
            }
        }

        internal override IEnumerable<UIElement> TreeChildren()
        {
            return containers;
        }
    }

    public class ListBox : ItemsControl
    {
        /// <summary>
        /// SelectedItem and SelectedIndex are plain values that neither follow each other nor raise
        /// SelectionChanged. SelectedIndex also starts at 0, rather than Silverlight's -1.
        /// </summary>
        public object SelectedItem { get; set; }
        public int SelectedIndex { get; set; }

    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        internal override void OnTapped()
        {
            if (IsEnabled) OnClick();
        }

        protected virtual void OnClick()
        {
            if (Click != null) Click(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    public class ToggleButton : ButtonBase
    {
        private bool? isChecked = false;

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                // Setting null raises Unchecked here, whereas in Silverlight a null check state
                // raises Indeterminate instead.
                RoutedEventHandler handler = value == true ? Checked : Unchecked;
                if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        /// <summary>As on the phone, a tap flips the check, then raises Click.</summary>
        protected override void OnClick()
        {
            OnToggle();
            base.OnClick();
        }

        protected virtual void OnToggle()
        {
            IsChecked = IsChecked != true;
        }
    }

}

namespace System.Windows
{
    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

    public struct FontWeight
    {
        internal string Name { get; set; }
    }

    public static class FontWeights
    {
        public static FontWeight Normal { get { return new FontWeight { Name = "Normal" }; } }
        public static FontWeight Bold { get { return new FontWeight { Name = "Bold" }; } }
        public static FontWeight SemiBold { get { return new FontWeight { Name = "SemiBold" }; } }
    }
}

namespace System.Windows.Input
{
    public class InputScope
    {
    }
}

namespace System.Windows.Shapes
{
    public class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
        public Stretch Stretch { get; set; }
    }

    public class Ellipse : Shape
    {
    }

    public class Rectangle : Shape
    {
        public double RadiusX { get; set; }
        public double RadiusY { get; set; }
    }

    public class Path : Shape
    {
        public Geometry Data { get; set; }
    }
}

namespace System.Windows.Markup
{
    /// <summary>Names the property that a XAML element's children go into.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public string Name { get; private set; }

        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }
    }
}
