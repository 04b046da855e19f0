// Stand-in for the phone's runtime: Silverlight's System.Windows core types, without layout or drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public object DefaultValue { get; }
    }

    public class DependencyProperty
    {
        internal string Name;
        internal PropertyMetadata Metadata;

        /// <summary>
        /// propertyType and ownerType are ignored, so values are not type-checked or kept apart by
        /// owner, and two properties with the same name share one slot; Silverlight uses both
        /// arguments.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata) =>
            new DependencyProperty { Name = name, Metadata = typeMetadata };
    }

    /// <summary>Keeps each property's value by name; a Binding stored there is evaluated when the property is read.</summary>
    public class DependencyObject
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object GetValue(DependencyProperty dp) => Get(dp.Name, dp.Metadata.DefaultValue);
        public void SetValue(DependencyProperty dp, object value) => values[dp.Name] = value;
        internal void SetBinding(string name, Data.Binding binding) => values[name] = binding;

        object Get(string name, object fallback)
        {
            if (!values.TryGetValue(name, out var value)) return fallback;
            // A Binding is evaluated again on every read, with no change notification; Silverlight
            // pushes updated values into the property instead.
            return value is Data.Binding binding ? binding.Evaluate(this) : value;
        }

        protected T Get<T>(T fallback = default, [CallerMemberName] string name = null)
        {
            var value = Get(name, fallback);
            return value is T typed ? typed : typeof(T) == typeof(string) && value != null ? (T)(object)value.ToString() : fallback;
        }

        protected void Set(object value, [CallerMemberName] string name = null) => values[name] = value;
    }

    public class RoutedEventArgs : EventArgs { }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get => Get(Visibility.Visible); set => Set(value); }
        public event EventHandler<Input.MouseButtonEventArgs> MouseLeftButtonUp;
        internal void Tap() => MouseLeftButtonUp?.Invoke(this, new Input.MouseButtonEventArgs());
    }

    public class FrameworkElement : UIElement
    {
        ResourceDictionary resources;
        public string Name { get; set; }
        public FrameworkElement Parent { get; internal set; }
        public ResourceDictionary Resources => resources ??= new ResourceDictionary { Owner = this };
        public object DataContext { get => Get<object>() ?? Parent?.DataContext; set => Set(value); }
        internal virtual IEnumerable<FrameworkElement> Kids => Enumerable.Empty<FrameworkElement>();

        /// <summary>Searches the whole tree this element belongs to.</summary>
        public object FindName(string name)
        {
            var root = this;
            while (root.Parent != null) root = root.Parent;
            return Find(root, name);
        }

        static FrameworkElement Find(FrameworkElement element, string name) =>
            element.Name == name ? element : element.Kids.Select(kid => Find(kid, name)).FirstOrDefault(found => found != null);
    }

    /// <summary>Looks a key up in its own entries, then its owner's parents', the application's and the phone's theme.</summary>
    public class ResourceDictionary : Dictionary<object, object>
    {
        internal FrameworkElement Owner;
        /// <summary>
        /// Only this one theme key is defined, with the value the dark theme gives. The phone's
        /// theme supplies many more keys and makes PhoneLightThemeVisibility Visible under the
        /// light theme.
        /// </summary>
        internal static readonly ResourceDictionary Theme = new ResourceDictionary { ["PhoneLightThemeVisibility"] = Visibility.Collapsed };

        public new object this[object key]
        {
            get
            {
                if (TryGetValue(key, out var value)) return value;
                if (Owner?.Parent != null) return Owner.Parent.Resources[key];
                if (this == Theme) return null;
                var app = Application.Current?.Resources;
                return app != null && app != this ? app[key] : Theme[key];
            }
            set => base[key] = value;
        }
    }

    /// <summary>A template's markup, built anew for each row.</summary>
    public class DataTemplate : DependencyObject
    {
        internal Func<object> Build;
        public DependencyObject LoadContent() => (DependencyObject)Build();
    }

    public class Application
    {
        public Application() { Current = this; }
        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public UIElement RootVisual { get; set; }
        public static void LoadComponent(object component, Uri resourceLocator) => Xaml.Load(component, resourceLocator);
    }

    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None, OK, Cancel }

    /// <summary>Shows on the console; with OKCancel the next input line, ok or cancel, answers.</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, "", MessageBoxButton.OK);

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("message: " + caption + (caption == "" ? "" : ": ") + messageBoxText);
            if (button == MessageBoxButton.OK) return MessageBoxResult.OK;
            Console.WriteLine("ok or cancel?");
            return Console.ReadLine()?.Trim() == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }
}
