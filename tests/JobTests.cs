/*
 * Each test runs the app on the console device through the shared Device fixture, feeding it
 * command lines and splitting what it prints into screens with Device.Screens, one per command
 * plus the opening one. The expected rows are built from the same CSV rates the services compute
 * from, via Pair, Quote, NewsTitle and Converted, and formatted with the invariant culture to
 * match a device started without LC_ALL. A storage folder reused across runs checks what the app
 * keeps, while a fresh folder starts clean. Because every test shares one server log, each test
 * calls Mark before running, so Requests counts only that test's calls.
 */
using System.Globalization;
using System.Windows;
using Currencies.Helpers.ProgressBar;
using Xunit;

namespace Currencies.Tests;

/// <summary>One test a job, each running the app on the console device as a person does.</summary>
public class JobTests : IClassFixture<Device>
{
    readonly Device device;

    public JobTests(Device device) { this.device = device; }

    /// <summary>
    /// Gives '.' decimals and ',' grouping, as the device prints when Device removed LC_ALL.
    /// </summary>
    static string Invariant(FormattableString text) => text.ToString(CultureInfo.InvariantCulture);

    /// <summary>Units of one currency per another, now and at the previous close.</summary>
    (double Last, double Previous) Pair(string from, string to) =>
        (device.Rates[to].Now / device.Rates[from].Now, device.Rates[to].Previous / device.Rates[from].Previous);

    /// <summary>The rate of a pair as the stand-in prices it, and its row on the rates list.</summary>
    (double Rate, string Row) Quote(string from, string to)
    {
        var (last, previous) = Pair(from, to);
        // A change of zero counts as Red, since only a rise is LimeGreen, and the format's first
        // section prints it as +0.0000.
        var change = last - previous;
        var colour = change > 0 ? "LimeGreen" : "Red";
        // With last 1.23456 and previous 1.2 the row reads "+0.0346 (LimeGreen) | 2.88%
        // (LimeGreen) | ", and the trailing " | " still matches because the host joins each row's
        // texts with " | ".
        var row = Invariant($"{from}/{to} | {last:0.0000} | {change:+0.0000;-0.0000} ({colour}) | {change / previous * 100:0.00}% ({colour}) | ");
        // Rounded to four places like the listed price, so Converted multiplies by the rate the
        // app itself shows.
        return (Math.Round(last, 4), row);
    }

    /// <summary>The title of the stand-in's news item on how one currency moved against another.</summary>
    string NewsTitle(string code, string other)
    {
        var (last, previous) = Pair(code, other);
        // From 1.0 to 0.98 this is -2, giving "falls 2.00%"; no change gives "rises 0.00%".
        var percent = (last - previous) / previous * 100;
        return Invariant($"{code} {(percent < 0 ? "falls" : "rises")} {Math.Abs(percent):0.00}% against {other} | ");
    }

    static string Converted(double amount, double rate, string from, string to) =>
        Invariant($"Result: {amount} {from} = {amount * rate:N4} {to}\nReverseResult: {amount} {to} = {amount / rate:N4} {from}\n");

    /// <summary>
    /// The index is the row a pick on CurrencyListBox selects; a code with no entry gives -1, which
    /// the host's pick takes as clearing the selection.
    /// </summary>
    static int CurrencyIndex(string code) => Array.FindIndex(CurrencyList.currencyList, c => c.EndsWith("- " + code));

    /// <summary>
    /// Each entry is six letters whose halves are the pair, as the [..3] and [3..] splits below
    /// assume.
    /// </summary>
    string[] DefaultPairs => MainPage.DEFAULT_CURRENCY.Replace("CURRENCY:", "").Split(',');

    [Fact]
    public void Start_ShowsTheDefaultPairsWithTheirQuotes()
    {
        var screen = Device.Screens(device.Run(Device.NewFolder()).Output)[0];

        Assert.StartsWith("MainPage\ncurrencyPivot: [rates] converter news\nlstCurrencies: 9 rows\n  0: EUR/USD | ", screen);
        for (int i = 0; i < 9; i++)
        {
            // Odd rows carry a striped background, printed before the row's texts because the host
            // lists a panel ahead of its children.
            var stripe = i % 2 == 1 ? "background #393939 | " : "";
            Assert.Contains($"  {i}: {stripe}{Quote(DefaultPairs[i][..3], DefaultPairs[i][3..]).Row}", screen);
        }
        Assert.Contains("menu: edit | refresh | feedback", screen);
    }

    [Fact]
    public void Converter_ConvertsTheAmountBothWaysAndSwallowsLetters()
    {
        var rate = Quote("USD", "EUR").Rate;
        // Typing goes in character by character, so the box keeping only 100 shows the letter was
        // dropped.
        var screens = Device.Screens(device.Run(Device.NewFolder(), "pick currencyPivot 1", "type AmountInput 1x00").Output);

        Assert.Contains("AmountInput: <100>\n" + Converted(100, rate, "USD", "EUR"), screens.Last());

        // A phone whose region writes decimals with a comma still reads the service's rate and the typed amount.
        screens = Device.Screens(device.RunIn("env LC_ALL=de_DE.UTF-8", Device.NewFolder(), "pick currencyPivot 1", "type AmountInput 1.5").Output);
        // Under de-DE, N4 writes a comma for decimals, while the amount is echoed as typed, which
        // is why 1.5 stays literal.
        Assert.Contains(string.Create(CultureInfo.GetCultureInfo("de-DE"), $"Result: 1.5 USD = {1.5 * rate:N4} EUR\n"), screens.Last());
    }

    [Fact]
    public void ChoosingCurrencies_ShowsThemAndKeepsThemAfterANewStart()
    {
        var folder = Device.NewFolder();
        var first = Device.Screens(device.Run(folder,
            "pick currencyPivot 1", "tap FromButton", $"pick CurrencyListBox {CurrencyIndex("GBP")}",
            "tap ToButton", $"pick CurrencyListBox {CurrencyIndex("JPY")}", "type AmountInput 100",
            "pick currencyPivot 2", "tap ButtonCurrencyNews", $"pick CurrencyListBox {CurrencyIndex("EUR")}").Output);
        var converted = Converted(100, Quote("GBP", "JPY").Rate, "GBP", "JPY");
        // Screen 6 follows the sixth command, the typed amount: 0 is the start, then pivot, From,
        // GBP, To, JPY.
        Assert.Contains("FromButton: [British Pound - GBP]\nTo\nToButton: [Japanese Yen - JPY]\nAmount\nAmountInput: <100>\n" + converted, first[6]);
        Assert.Contains("ButtonCurrencyNews: [Euro - EUR]", first.Last());
        Assert.Contains("  0: " + NewsTitle("EUR", "USD"), first.Last());

        // A second start in the same folder must bring back both converter currencies and the news
        // currency without choosing them again.
        var again = Device.Screens(device.Run(folder, "pick currencyPivot 1", "type AmountInput 100", "pick currencyPivot 2").Output);
        // Of four screens (start, pivot, typing, news pivot), the second from last follows the
        // typing.
        Assert.Contains("FromButton: [British Pound - GBP]\nTo\nToButton: [Japanese Yen - JPY]\nAmount\nAmountInput: <100>\n" + converted, again[^2]);
        Assert.Contains("ButtonCurrencyNews: [Euro - EUR]", again.Last());
        Assert.Contains("  0: " + NewsTitle("EUR", "USD"), again.Last());
    }

    [Fact]
    public void Charts_OpenForARowAndForTheConverterAndAskForThePickedPeriod()
    {
        // Taken before the run so the request check ignores earlier tests' charts.
        var mark = device.Mark();
        var screens = Device.Screens(device.Run(Device.NewFolder(), "pick lstCurrencies 1", "tap FullChart", "pick ChartListBox 5").Output);

        // Picking row 1 opens its chart, tapping the chart opens the period list, and picking
        // period 5 returns to the chart.
        Assert.StartsWith("ChartView\nFullChart: image 512x288", screens[1]);
        Assert.StartsWith("ChartList\n", screens[2]);
        Assert.Contains("ChartListBox: 7 rows\n  0: 1 day\n  1: 5 days\n  2: 1 month\n  3: 3 months\n  4: 6 months\n  5: 1 year\n  6: 2 years\n", screens[2]);
        Assert.StartsWith("ChartView\nFullChart: image 512x288", screens[3]);
        // Row 1 is USD/JPY and period 5 is "1 year", so the chart request must carry both.
        device.Requests(mark, line => line.StartsWith("/z?") && line.Contains("t=1y&s=USDJPY=X"));

        mark = device.Mark();
        screens = Device.Screens(device.Run(Device.NewFolder(), "pick currencyPivot 1", "tap Chart").Output);
        Assert.StartsWith("ChartView\nFullChart: image 512x288", screens.Last());
        device.Requests(mark, line => line.StartsWith("/z?") && line.EndsWith("&s=USDEUR=X"));
    }

    [Fact]
    public void News_ListsTheFeedForTheNewsCurrencyAndRefreshLoadsItAgain()
    {
        var mark = device.Mark();
        var screens = Device.Screens(device.Run(Device.NewFolder(), "pick currencyPivot 2", "tap ButtonNewsRefresh").Output);

        // The news feed for USD lists one item per other CSV currency, in the file's order.
        var others = device.Rates.Keys.Where(k => k != "USD").ToList();
        foreach (var screen in screens[1..])
        {
            Assert.StartsWith("MainPage\ncurrencyPivot: rates converter [news]\nButtonCurrencyNews: [U.S. Dollar - USD]\n", screen);
            Assert.Contains($"lstNews: {others.Count} rows\n", screen);
            for (int i = 0; i < others.Count; i++) Assert.Contains($"  {i}: " + NewsTitle("USD", others[i]), screen);
        }
        // Two feed requests, one on reaching the news pivot and one for the refresh tap.
        device.Requests(mark, line => line == "/finance/company_news?output=rss&q=CURRENCY:USD", 2);
    }

    [Fact]
    public void Edit_AddsAndDeletesPairsKeepsThemAndFallsBackToTheDefaultWhenEmpty()
    {
        var folder = Device.NewFolder();
        var screens = Device.Screens(device.Run(folder, "menu edit", "tap EditFromButton", $"pick CurrencyListBox {CurrencyIndex("GBP")}",
            "tap EditToButton", $"pick CurrencyListBox {CurrencyIndex("JPY")}", "tap EditAddButton",
            "pick lstCurrencyEdit 0", "cancel", "pick lstCurrencyEdit 1", "ok", "tap EditBackButton").Output);
        var pairs = DefaultPairs.Select(p => p.Insert(3, "/")).ToList();

        // Screen 1 is the edit page after the menu; pairs are listed with a slash and no quotes.
        Assert.Contains("lstCurrencyEdit: 9 rows\n" + string.Concat(pairs.Select((p, i) => $"  {i}: {p}\n")), screens[1]);
        Assert.Contains("EditFromButton: [British Pound - GBP]\nEditToButton: [Japanese Yen - JPY]", screens[5]);
        Assert.Contains("lstCurrencyEdit: 10 rows\n", screens[6]);
        Assert.Contains("  9: GBP/JPY\n", screens[6]);
        // The screen indexes count a pick and its cancel or ok answer as one screen, so the answer
        // is read by the page rather than printing a screen of its own; after cancel, row 0 is
        // still there.
        Assert.Contains("lstCurrencyEdit: 10 rows\n  0: EUR/USD\n", screens[7]);
        // The ok deleted row 1, USD/JPY, leaving nine rows with GBP/USD moved up.
        Assert.Contains("lstCurrencyEdit: 9 rows\n  0: EUR/USD\n  1: GBP/USD\n", screens[8]);
        // The added pair goes last, after the default pairs minus the deleted one.
        var edited = pairs.Where(p => p != "USD/JPY").Append("GBP/JPY").ToList();
        // The list after going back, and a fresh start in the same folder, must both show the
        // edited pairs.
        foreach (var screen in new[] { screens[9], Device.Screens(device.Run(folder).Output)[0] })
        {
            Assert.Contains("lstCurrencies: 9 rows\n", screen);
            for (int i = 0; i < edited.Count; i++) Assert.Contains($"  {i}: {(i % 2 == 1 ? "background #393939 | " : "")}{Quote(edited[i][..3], edited[i][4..]).Row}", screen);
        }

        // Nine picks each answered ok delete every default pair.
        var deleteAll = Enumerable.Repeat(new[] { "pick lstCurrencyEdit 0", "ok" }, 9).SelectMany(l => l);
        var run = device.Run(Device.NewFolder(), deleteAll.Prepend("menu edit").Concat(new[] { "tap EditBackButton", "menu edit" }).ToArray());
        screens = Device.Screens(run.Output);
        Assert.Equal(0, run.ExitCode);
        // Screens from the end: the emptied edit list, the main page after going back, then the
        // edit page opened again.
        Assert.Contains("lstCurrencyEdit: 0 rows\n", screens[^3]);
        // An empty list falls back to the default pairs, both on the main page and in the editor.
        Assert.Contains("lstCurrencies: 9 rows\n  0: EUR/USD | ", screens[^2]);
        Assert.Contains("lstCurrencyEdit: 9 rows\n  0: EUR/USD\n", screens[^1]);
    }

    [Fact]
    public void Menu_RefreshLoadsThePageAgainAndFeedbackOpensTheMail()
    {
        var mark = device.Mark();
        var output = device.Run(Device.NewFolder(), "menu refresh", "menu feedback").Output;

        // Screen 1 follows the refresh and must show the rates page again.
        Assert.StartsWith("MainPage\ncurrencyPivot: [rates] converter news\nlstCurrencies: 9 rows\n", Device.Screens(output)[1]);
        // Two quote requests: the first load and the refresh.
        device.Requests(mark, line => line == "/finance/info?client=ig&q=" + MainPage.DEFAULT_CURRENCY, 2);
        Assert.Contains("mail: To: feedback@rates.example; Subject: Currencies - Feedback; Body: \n", output);
    }

    [Fact]
    public void Converter_UsesTheLastGoodRateWhenTheReplyIsEmptyOrTheServicesCannotBeReached()
    {
        var folder = Device.NewFolder();
        // This first run only fetches and keeps the USD to EUR rate in the folder.
        device.Run(folder, "pick currencyPivot 1");
        var screens = Device.Screens(device.Run(folder, "pick currencyPivot 1", "tap ToButton", $"pick CurrencyListBox {CurrencyIndex("AED")}", "type AmountInput 100").Output);
        // Shows AED as the target but the kept USD/EUR rate, since the reply for AED gives no new
        // rate.
        var withLastGoodRate = Converted(100, Quote("USD", "EUR").Rate, "USD", "AED");

        Assert.Contains(withLastGoodRate, screens.Last());

        // A port is taken and released, so nothing listens on it and every proxied request fails;
        // env then overrides the proxy the fixture sets.
        var closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        closed.Start();
        var unreachable = "env http_proxy=http://" + closed.LocalEndpoint;
        closed.Stop();
        screens = Device.Screens(device.RunIn(unreachable, folder, "pick currencyPivot 1", "type AmountInput 100").Output);
        Assert.Contains(withLastGoodRate, screens.Last());

        // A fresh folder has no kept rate: the app must still exit cleanly, with an empty rates
        // list.
        var run = device.RunIn(unreachable, Device.NewFolder(), "pick currencyPivot 1", "type AmountInput 100");
        Assert.Equal(0, run.ExitCode);
        Assert.StartsWith("MainPage\ncurrencyPivot: [rates] converter news\nlstCurrencies: 0 rows\n", Device.Screens(run.Output)[0]);
    }

    [Fact]
    public void LightTheme_StripesRowsWithTheLightColour()
    {
        // Device splits the command at its first space only, so " --light" reaches the host as a
        // separate argument.
        var screen = Device.Screens(device.Run(Device.NewFolder() + " --light").Output)[0];

        Assert.Contains("  1: background #FCF6CF | USD/JPY | ", screen);
        Assert.DoesNotContain("#393939", screen);
    }

    [Fact]
    public void BooleanToVisibilityConverter_MapsAndInvertsWithItsParameter()
    {
        var converter = new BooleanToVisibilityConverter();

        Assert.Equal(Visibility.Visible, converter.Convert(true, typeof(Visibility), null, CultureInfo.InvariantCulture));
        // Anything not a bool maps to Collapsed.
        Assert.Equal(Visibility.Collapsed, converter.Convert("yes", typeof(Visibility), null, CultureInfo.InvariantCulture));
        // A parameter that reads True inverts the mapping, as does a true parameter on the way
        // back.
        Assert.Equal(Visibility.Collapsed, converter.Convert(true, typeof(Visibility), "True", CultureInfo.InvariantCulture));
        Assert.Equal(true, converter.ConvertBack(Visibility.Visible, typeof(bool), null, CultureInfo.InvariantCulture));
        Assert.Equal(true, converter.ConvertBack(Visibility.Collapsed, typeof(bool), true, CultureInfo.InvariantCulture));
    }

    [Fact]
    public void NoNetwork_ShowsItsMessageAndAnEmptyPage()
    {
        using var probe = System.Diagnostics.Process.Start("unshare", "-n true");
        probe.WaitForExit();
        // The test passes without checking where no isolated network can be made.
        if (probe.ExitCode != 0) return; // no network namespace of its own can be made here

        var folder = Device.NewFolder();
        device.Run(folder, "menu edit");
        var output = device.RunIn("unshare -n", folder).Output;

        // The message comes before the first screen, and that MainPage screen has no lines at all.
        Assert.StartsWith("message: No network connection. The application will terminate.\n== MainPage\n\n", output);
    }
}
