// Stand-in for the phone: a console device that starts the app, prints its screen and takes a person's
// taps and typing as commands. Usage: PhoneHost [storage folder] [--light]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

/// <summary>
/// Runs the app's assembly as a console phone: it creates the app's Application subclass, navigates
/// the root frame to the manifest's default page, then for each input line until quit or end of
/// input carries out a tap, type, pick or menu command on the visible element of that x:Name,
/// drains the dispatcher and prints the current page's visible texts.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        // The phone's region format: the one LC_ALL names, such as de_DE.UTF-8, else the invariant one.
        if (Environment.GetEnvironmentVariable("LC_ALL") == null) CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        IsolatedStorageSettings.Folder = args.FirstOrDefault(a => a != "--light")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".currencies");
        Directory.CreateDirectory(IsolatedStorageSettings.Folder);
        if (args.Contains("--light")) ResourceDictionary.Theme["PhoneLightThemeVisibility"] = Visibility.Visible;
        try
        {
            var app = Assembly.Load("Currencies");
            var manifest = XElement.Load(app.GetManifestResourceStream("Properties/WMAppManifest.xml"));
            Activator.CreateInstance(app.GetTypes().First(t => t.IsSubclassOf(typeof(Application))));
            var frame = (PhoneApplicationFrame)Application.Current.RootVisual;
            frame.Navigate(new Uri("/" + (string)manifest.Descendants("DefaultTask").First().Attribute("NavigationPage"), UriKind.Relative));
            for (string line = "show"; line != null && line != "quit"; line = Console.ReadLine())
            {
                if (Console.IsInputRedirected && line != "show") Console.WriteLine("> " + line);
                if (!Run(frame.Content as PhoneApplicationPage, line.Split(' ', 3))) Console.WriteLine("nothing on this page answers: " + line);
                Dispatcher.Current.RunUntilIdle();
                Show(frame.Content as PhoneApplicationPage);
            }
            return 0;
        }
        catch (Exception e)
        {
            Console.WriteLine("The app ended: " + e);
            return 1;
        }
    }

    static bool Run(PhoneApplicationPage page, string[] command)
    {
        var target = command.Length > 1 ? Visible(page?.Content).FirstOrDefault(e => e.Name == command[1]) : null;
        switch (command[0])
        {
            case "show": return true;
            case "tap" when target is Button button: button.OnClick(); return true;
            case "tap" when target is Image image: image.Tap(); return true;
            case "type" when target is TextBox box && command.Length == 3:
                foreach (var character in command[2]) box.Type(character);
                return true;
            case "pick" when target is Selector selector && command.Length == 3 && int.TryParse(command[2], out var index) && index >= -1 && index < selector.Items.Count:
                selector.SelectedIndex = index;
                return true;
            case "menu":
                var item = page?.ApplicationBar is { IsVisible: true } bar
                    ? bar.MenuItems.Cast<ApplicationBarMenuItem>().FirstOrDefault(m => m.Text == string.Join(" ", command.Skip(1))) : null;
                item?.OnClick();
                return item != null;
            default: return false;
        }
    }

    /// <summary>The elements a person sees: a pivot shows only its selected item.</summary>
    static IEnumerable<FrameworkElement> Visible(object content)
    {
        if (content is not FrameworkElement element || element.Visibility == Visibility.Collapsed) return [];
        IEnumerable<object> kids = element switch
        {
            Pivot pivot => pivot.Items.Skip(pivot.SelectedIndex).Take(pivot.SelectedIndex < 0 ? 0 : 1),
            Panel panel => panel.Children,
            ContentControl control => [control.Content],
            _ => [],
        };
        return kids.SelectMany(Visible).Prepend(element);
    }

    static void Show(PhoneApplicationPage page)
    {
        if (page == null) return;
        Console.WriteLine("== " + page.GetType().Name);
        foreach (var line in Texts(page.Content)) Console.WriteLine(line);
        if (page.ApplicationBar is { IsVisible: true } bar)
            Console.WriteLine("menu: " + string.Join(" | ", bar.MenuItems.Cast<ApplicationBarMenuItem>().Select(m => m.Text)));
        Console.WriteLine();
    }

    /// <summary>What a person reads: a line for each element they see, or the content itself where it is not an element.</summary>
    static IEnumerable<string> Texts(object content) =>
        content is FrameworkElement ? Visible(content).SelectMany(Lines) : content == null ? [] : [content.ToString()];

    /// <summary>One element's own lines, its x:Name first; a list's rows numbered, each on one line.</summary>
    static IEnumerable<string> Lines(FrameworkElement element)
    {
        var name = element.Name == null ? "" : element.Name + ": ";
        switch (element)
        {
            case TextBlock text:
                yield return name + text.Text + (text.Foreground == null ? "" : " (" + text.Foreground + ")");
                break;
            case Button button: yield return name + "[" + button.Content + "]"; break;
            case TextBox box: yield return name + "<" + box.Text + ">"; break;
            case Image image: yield return name + "image " + image.Source?.PixelWidth + "x" + image.Source?.PixelHeight; break;
            case ProgressBar: yield return "progress"; break;
            case Pivot pivot:
                yield return name + string.Join(" ", pivot.Items.Cast<PivotItem>().Select((p, i) => i == pivot.SelectedIndex ? "[" + p.Header + "]" : p.Header));
                break;
            case ListBox list:
                yield return name + list.Items.Count + " rows";
                for (int i = 0; i < list.Items.Count; i++)
                    yield return "  " + i + ": " + string.Join(" | ", Texts(list.ItemTemplate == null ? list.Items[i] : Row(list, list.Items[i])));
                break;
            case Panel panel:
                if (panel.Background != null && panel.Background != "Transparent") yield return "background " + panel.Background;
                break;
            case ContentControl { Content: not FrameworkElement and not null } control:
                yield return control.Content.ToString();
                break;
        }
    }

    static FrameworkElement Row(ListBox list, object item)
    {
        var row = (FrameworkElement)list.ItemTemplate.LoadContent();
        row.DataContext = item;
        return row;
    }
}
