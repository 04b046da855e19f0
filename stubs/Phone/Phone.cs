// Stand-in for the phone's runtime: Microsoft.Phone's pages, shell and tasks, navigation, the UI thread,
// isolated storage settings and Silverlight's WebClient.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
        public Shell.ApplicationBar ApplicationBar { get; set; }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class Pivot : Selector { }

    public class PhoneApplicationFrame : FrameworkElement
    {
        public PhoneApplicationFrame() { NavigationService = new NavigationService(this); }
        public NavigationService NavigationService { get; }
        public object Content { get; internal set; }
        public bool Navigate(Uri source) => NavigationService.Navigate(source);
    }
}

namespace Microsoft.Phone.Shell
{
    public class ApplicationBar
    {
        public bool IsVisible { get; set; } = true;
        public IList MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public event EventHandler Click;
        internal void OnClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>The status bar: nothing to show on the console.</summary>
    public static class SystemTray { }
}

namespace Microsoft.Phone.Tasks
{
    /// <summary>Prints the mail that the phone's mail app would open.</summary>
    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public void Show() => Console.WriteLine("mail: To: " + To + "; Subject: " + Subject + "; Body: " + Body);
    }
}

namespace System.Windows.Navigation
{
    /// <summary>
    /// Empty here; on the phone, NavigationEventArgs also carries the navigation's details, such as
    /// the Uri and the Content.
    /// </summary>
    public class NavigationEventArgs : EventArgs { }

    /// <summary>Navigations are queued on the UI thread; one asked for while another is pending stops and replaces it.</summary>
    public sealed class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;
        Uri pending;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }
        public Uri Source { get; private set; }

        public bool Navigate(Uri source)
        {
            if (pending == null) Dispatcher.Current.BeginInvoke(() => { var target = pending; pending = null; Open(target); });
            pending = source;
            return true;
        }

        void Open(Uri source)
        {
            // No OnNavigatingFrom step comes before this, so a page cannot cancel a navigation
            // here as it can in Silverlight.
            var e = new NavigationEventArgs();
            (frame.Content as Page)?.OnNavigatedFrom(e);
            var assembly = Application.Current.GetType().Assembly;
            var page = (Page)Activator.CreateInstance(assembly.GetType(Xaml.ClassOf(assembly, source.OriginalString.Split('?')[0].TrimStart('/'))));
            page.NavigationService = this;
            Source = source;
            frame.Content = page;
            page.OnNavigatedTo(e);
        }
    }
}

namespace System.Windows.Threading
{
    /// <summary>The UI thread: runs queued work one item at a time until nothing is queued and no download is open.</summary>
    public class Dispatcher
    {
        internal static Dispatcher Current = new Dispatcher();
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        int open;

        public void BeginInvoke(Action a) => queue.Add(a);
        internal void Opened() => Interlocked.Increment(ref open);
        internal void Closed(Action a) => queue.Add(() => { Interlocked.Decrement(ref open); a(); });

        internal void RunUntilIdle()
        {
            while (queue.TryTake(out var action, Volatile.Read(ref open) > 0 ? -1 : 0)) action();
        }
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>Strings and ints, written through to settings.json in the storage folder.</summary>
    public sealed class IsolatedStorageSettings
    {
        internal static string Folder = ".";
        static IsolatedStorageSettings applicationSettings;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        static string FilePath => Path.Combine(Folder, "settings.json");

        public static IsolatedStorageSettings ApplicationSettings => applicationSettings ??= Load();

        static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            // Numbers come back as Int32, so a saved double or bool makes loading fail, unlike on
            // the phone, which keeps any serializable value.
            if (File.Exists(FilePath))
                foreach (var (key, value) in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)))
                    settings.values[key] = value.ValueKind == JsonValueKind.Number ? value.GetInt32() : value.GetString();
            return settings;
        }

        public bool Contains(string key) => values.ContainsKey(key);

        public object this[string key]
        {
            get => values[key];
            // Each write saves the file at once, whereas the phone's IsolatedStorageSettings keeps
            // changes in memory until Save is called or the app closes.
            set { values[key] = value; File.WriteAllText(FilePath, JsonSerializer.Serialize(values)); }
        }
    }
}

namespace System.Net
{
    public delegate void OpenReadCompletedEventHandler(object sender, OpenReadCompletedEventArgs e);

    public class OpenReadCompletedEventArgs : EventArgs
    {
        readonly Stream result;
        internal OpenReadCompletedEventArgs(Stream result, Exception error) { this.result = result; Error = error; }
        public Exception Error { get; }
        public Stream Result => Error == null ? result : throw new TargetInvocationException(Error);
    }

    /// <summary>Downloads the whole reply with HttpClient (so http_proxy applies) and completes on the UI thread.</summary>
    public class WebClient
    {
        static readonly HttpClient http = new HttpClient();
        /// <summary>
        /// Ignored here, since the whole reply is always read into memory; Silverlight streams the
        /// reply when this is false.
        /// </summary>
        public bool AllowReadStreamBuffering { get; set; }
        public event OpenReadCompletedEventHandler OpenReadCompleted;

        public void OpenReadAsync(Uri address)
        {
            var dispatcher = Dispatcher.Current;
            dispatcher.Opened();
            http.GetByteArrayAsync(address).ContinueWith(t => dispatcher.Closed(() => OpenReadCompleted?.Invoke(this,
                t.IsFaulted ? new OpenReadCompletedEventArgs(null, t.Exception.InnerException) : new OpenReadCompletedEventArgs(new MemoryStream(t.Result), null))));
        }
    }
}
