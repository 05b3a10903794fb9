// Stand-in for the phone platform: the Silverlight controls of System.Windows.Controls and System.Windows.Shapes
// that the app's pages name. They keep values and raise the events a touch or a key raises; they draw nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Media;

namespace System.Windows
{
    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);
}

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList RemovedItems { get; private set; }
        public IList AddedItems { get; private set; }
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
        public bool IsTabStop { get; set; }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                if (IsEnabledChanged != null)
                    IsEnabledChanged(this, new DependencyPropertyChangedEventArgs(!value, value));
            }
        }

        public event DependencyPropertyChangedEventHandler IsEnabledChanged;

        /// <summary>
        /// Always returns true here and ignores IsEnabled, IsTabStop and visibility, while
        /// Silverlight returns false when the control cannot take focus.
        /// </summary>
        public bool Focus()
        {
            System.Windows.Input.FocusManager.SetFocus(this);
            return true;
        }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
        internal override void AddChild(object child) { Content = child; }
        public override IEnumerable<object> LogicalChildren { get { yield return Content; } }
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }
        internal override void AddChild(object child) { Content = (UIElement)child; }
        public override IEnumerable<object> LogicalChildren { get { yield return Content; } }
    }

    public class Page : UserControl
    {
        public System.Windows.Navigation.NavigationService NavigationService { get; internal set; }
        public System.Windows.Navigation.NavigationContext NavigationContext { get; internal set; }

        protected virtual void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e) { }

        internal void RaiseNavigatedTo(System.Windows.Navigation.NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void RaiseNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e) { OnNavigatedFrom(e); }
    }

    public class ScrollViewer : ContentControl { }

    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        protected override void OnTapped()
        {
            if (IsEnabled && Click != null)
                Click(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    public class Button : ButtonBase { }

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }
    }

    public class ToggleButton : ButtonBase
    {
        private bool? isChecked = false;

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                // A null value raises Unchecked in this stub; Silverlight raises its Indeterminate
                // event for null instead.
                RoutedEventHandler handler = value == true ? Checked : Unchecked;
                if (handler != null)
                    handler(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        protected override void OnTapped()
        {
            if (!IsEnabled)
                return;
            // A null IsChecked becomes true here, whereas Silverlight's toggle without
            // IsThreeState turns null into false.
            IsChecked = IsChecked != true;
            base.OnTapped();
        }
    }

    public class CheckBox : ToggleButton { }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        public double FontSize { get; set; }
        public FontFamily FontFamily { get; set; }
        public Brush Foreground { get; set; }
    }

    public class TextBox : Control
    {
        private string text = "";

        public string Text
        {
            get { return text; }
            set { text = value ?? ""; }
        }

        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }
        public System.Windows.Input.InputScope InputScope { get; set; }

        /// <summary>
        /// No range check in this stub; Silverlight throws ArgumentOutOfRangeException for a
        /// negative start or length.
        /// </summary>
        public void Select(int start, int length)
        {
            SelectionStart = start;
            SelectionLength = length;
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }
    }

    public class UIElementCollection : List<UIElement>
    {
        private readonly FrameworkElement owner;

        internal UIElementCollection(FrameworkElement owner) { this.owner = owner; }

        public new void Add(UIElement element)
        {
            base.Add(element);
            FrameworkElement child = element as FrameworkElement;
            if (child != null)
            {
                child.Parent = owner;
                if (owner.loaded)
                    child.RaiseLoaded();
            }
        }

        public new bool Remove(UIElement element)
        {
            FrameworkElement child = element as FrameworkElement;
            if (child != null)
                child.RaiseUnloaded();
            return base.Remove(element);
        }

        public new void Clear()
        {
            foreach (UIElement element in ToArray())
                Remove(element);
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }
        internal override void AddChild(object child) { Children.Add((UIElement)child); }
        public override IEnumerable<object> LogicalChildren { get { return Children; } }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Canvas : Panel
    {
        /// <summary>
        /// Does nothing in this stub; Silverlight stores the value as the Canvas.ZIndex attached
        /// property, which orders drawing among siblings.
        /// </summary>
        public static void SetZIndex(UIElement element, int value) { }
    }

    public class RowDefinition : DependencyObject { }
    public class ColumnDefinition : DependencyObject { }

    public class Grid : Panel
    {
        public Grid() { RowDefinitions = new List<RowDefinition>(); ColumnDefinitions = new List<ColumnDefinition>(); }
        public List<RowDefinition> RowDefinitions { get; private set; }
        public List<ColumnDefinition> ColumnDefinitions { get; private set; }
    }

    public class Border : FrameworkElement
    {
        public UIElement Child { get; set; }
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }
        internal override void AddChild(object child) { Child = (UIElement)child; }
        public override IEnumerable<object> LogicalChildren { get { yield return Child; } }
    }

    public class ItemCollection : IEnumerable
    {
        private readonly ItemsControl owner;

        internal ItemCollection(ItemsControl owner) { this.owner = owner; }

        public int Count { get { return owner.ItemList.Count; } }
        public object this[int index] { get { return owner.ItemList[index]; } set { owner.items[index] = value; owner.Realize(); } }
        public IEnumerator GetEnumerator() { return owner.ItemList.GetEnumerator(); }
        /// <summary>
        /// While ItemsSource is set, Add, Clear and the indexer setter here change a list that
        /// ItemList does not read, so nothing shown changes; Silverlight throws
        /// InvalidOperationException instead.
        /// </summary>
        public void Add(object item) { owner.items.Add(item); owner.Realize(); }
        public void Clear() { owner.items.Clear(); owner.Realize(); }
    }

    /// <summary>
    /// Shows its items: for each item of ItemsSource (or Items) it realises the ItemTemplate with the
    /// item's bindings, so that the item's elements and their handlers exist (Containers).
    /// </summary>
    public class ItemsControl : Control
    {
        internal readonly List<object> items = new List<object>();
        private IEnumerable itemsSource;

        public ItemsControl()
        {
            Items = new ItemCollection(this);
            Containers = new List<DependencyObject>();
        }

        public ItemCollection Items { get; private set; }
        public DataTemplate ItemTemplate { get; set; }
        public List<DependencyObject> Containers { get; private set; }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                INotifyCollectionChanged old = itemsSource as INotifyCollectionChanged;
                if (old != null)
                    old.CollectionChanged -= OnSourceChanged;
                itemsSource = value;
                INotifyCollectionChanged now = value as INotifyCollectionChanged;
                if (now != null)
                    now.CollectionChanged += OnSourceChanged;
                Realize();
                OnItemsChanged();
            }
        }

        internal List<object> ItemList
        {
            get
            {
                if (itemsSource == null)
                    return items;
                List<object> list = new List<object>();
                foreach (object item in itemsSource)
                    list.Add(item);
                return list;
            }
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Realize();
            OnItemsChanged();
        }

        protected virtual void OnItemsChanged() { }

        internal override void AddChild(object child) { Items.Add(child); }
        public override IEnumerable<object> LogicalChildren { get { return Containers; } }

        internal void Realize()
        {
            foreach (DependencyObject c in Containers)
            {
                FrameworkElement e = c as FrameworkElement;
                if (e != null)
                    e.RaiseUnloaded();
            }
            Containers.Clear();
            foreach (object item in ItemList)
            {
                DependencyObject container = item as UIElement;
                if (container == null && ItemTemplate != null)
                    container = ItemTemplate.LoadContent(item);
                if (container == null)
                    container = new TextBlock { Text = Convert.ToString(item) };
                FrameworkElement element = container as FrameworkElement;
                if (element != null)
                {
                    element.DataContext = item;
                    element.Parent = this;
                }
                Containers.Add(container);
                if (element != null && loaded)
                    element.RaiseLoaded();
            }
        }

        /// <summary>A tap on the index-th shown item.</summary>
        public virtual void TapItem(int index)
        {
            UIElement element = Containers[index] as UIElement;
            if (element != null)
                element.RaiseTap();
        }
    }

    public class Selector : ItemsControl
    {
        private int selectedIndex = -1;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (selectedIndex == value)
                    return;
                object removed = SelectedItem;
                selectedIndex = value;
                object added = SelectedItem;
                if (SelectionChanged != null)
                    SelectionChanged(this, new SelectionChangedEventArgs(
                        removed == null ? new object[0] : new[] { removed },
                        added == null ? new object[0] : new[] { added }));
            }
        }

        public object SelectedItem
        {
            get
            {
                List<object> list = ItemList;
                return selectedIndex >= 0 && selectedIndex < list.Count ? list[selectedIndex] : null;
            }
            set { SelectedIndex = ItemList.IndexOf(value); }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        protected override void OnItemsChanged()
        {
            selectedIndex = -1;
        }

        public override void TapItem(int index)
        {
            base.TapItem(index);
            SelectedIndex = index;
        }
    }

    public class ListBox : Selector
    {
        /// <summary>
        /// Does nothing here; Silverlight scrolls the list so that the item comes into view.
        /// </summary>
        public void ScrollIntoView(object item) { }
    }

    public class Slider : Control
    {
        public Orientation Orientation { get; set; }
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

    public class Rectangle : Shape { }

    public class Path : Shape
    {
        public Geometry Data { get; set; }
    }
}
