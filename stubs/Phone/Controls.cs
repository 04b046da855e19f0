// Stand-in for the phone's runtime: Silverlight's controls, bindings, input and pictures, without layout or drawing.
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls
{
    /// <summary>
    /// Empty here; Silverlight's SelectionChangedEventArgs also carries AddedItems and
    /// RemovedItems.
    /// </summary>
    public class SelectionChangedEventArgs : RoutedEventArgs { }
    public class TextChangedEventArgs : RoutedEventArgs { }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
        /// <summary>
        /// A string here, where Silverlight's Panel.Background and TextBlock.Foreground are
        /// Brushes.
        /// </summary>
        public string Background { get => Get<string>(); set => Set(value); }
        internal override IEnumerable<FrameworkElement> Kids => Children.OfType<FrameworkElement>();
    }

    public class Grid : Panel { }
    public class StackPanel : Panel { }
    public class ProgressBar : FrameworkElement { }

    public class TextBlock : FrameworkElement
    {
        public string Text { get => Get<string>(); set => Set(value); }
        public string Foreground { get => Get<string>(); set => Set(value); }
    }

    public class ContentControl : FrameworkElement
    {
        public object Content { get => Get<object>(); set => Set(value); }
        internal override IEnumerable<FrameworkElement> Kids => Content is FrameworkElement content ? new[] { content } : base.Kids;
    }

    public class UserControl : ContentControl { }
    public class ListBoxItem : ContentControl { }

    public class Page : UserControl
    {
        public Navigation.NavigationService NavigationService { get; internal set; }
        protected internal virtual void OnNavigatedTo(Navigation.NavigationEventArgs e) { }
        protected internal virtual void OnNavigatedFrom(Navigation.NavigationEventArgs e) { }
    }

    public class Button : ContentControl
    {
        public event EventHandler<RoutedEventArgs> Click;
        internal void OnClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class Image : FrameworkElement
    {
        public Media.Imaging.BitmapImage Source { get; set; }
    }

    public class TextBox : FrameworkElement
    {
        public event EventHandler<Input.KeyEventArgs> KeyDown;
        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text
        {
            get => Get("");
            set { Set(value); TextChanged?.Invoke(this, new TextChangedEventArgs()); }
        }

        /// <summary>A key press: digits give 48 to 57, '.' 190 and a letter its upper-case code.</summary>
        internal void Type(char character)
        {
            var e = new Input.KeyEventArgs { PlatformKeyCode = character == '.' ? 190 : char.ToUpperInvariant(character) };
            KeyDown?.Invoke(this, e);
            if (!e.Handled) Text += character;
        }
    }

    public class ListBox : Selector
    {
        public DataTemplate ItemTemplate { get; set; }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class Selector : FrameworkElement
    {
        readonly List<object> items = new List<object>();
        IEnumerable itemsSource;
        int selectedIndex = -1;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        /// <summary>
        /// While ItemsSource is set, this returns a new copy, so an item added to it is lost
        /// without notice; Silverlight instead throws InvalidOperationException when Items is
        /// changed while ItemsSource is in use.
        /// </summary>
        public IList<object> Items => itemsSource?.Cast<object>().ToList() ?? items;
        internal override IEnumerable<FrameworkElement> Kids => items.OfType<FrameworkElement>();

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                if (itemsSource is INotifyCollectionChanged old) old.CollectionChanged -= SourceChanged;
                itemsSource = value;
                if (value is INotifyCollectionChanged observable) observable.CollectionChanged += SourceChanged;
            }
        }

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (value == selectedIndex) return;
                selectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }

        void SourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Here only removing the selected item clears the selection. A Reset, or a removal
            // before the selected item, leaves SelectedIndex unchanged, whereas Silverlight
            // updates it.
            if (e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex == selectedIndex) SelectedIndex = -1;
        }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>Reads Path from the DataContext, or from the element named ElementName, through the Converter.</summary>
    public class Binding
    {
        public string Path { get; set; }
        public string ElementName { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }

        internal object Evaluate(DependencyObject target)
        {
            var element = target as FrameworkElement;
            var source = ElementName != null ? element?.FindName(ElementName) : element?.DataContext;
            // Path is a single property name here, so a dotted path gives null, though Silverlight
            // follows it.
            var value = string.IsNullOrEmpty(Path) ? source : source?.GetType().GetProperty(Path)?.GetValue(source);
            return Converter == null ? value : Converter.Convert(value, typeof(object), ConverterParameter, CultureInfo.CurrentCulture);
        }
    }
}

namespace System.Windows.Input
{
    public class MouseButtonEventArgs : RoutedEventArgs { }

    public class KeyEventArgs : RoutedEventArgs
    {
        public int PlatformKeyCode { get; internal set; }
        public bool Handled { get; set; }
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>Reads only a PNG's width and height; nothing is drawn.</summary>
    public class BitmapImage
    {
        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }

        public void SetSource(Stream streamSource)
        {
            var header = new byte[24];
            streamSource.ReadExactly(header);
            PixelWidth = BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(16));
            PixelHeight = BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(20));
        }
    }
}
