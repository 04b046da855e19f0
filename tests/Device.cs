using System.Diagnostics;
using System.Globalization;
using Xunit;

namespace Currencies.Tests;

/// <summary>
/// Starts the finance services stand-in once on a free loopback port, runs the console device against it
/// and reads the data file the stand-in computes from.
/// </summary>
public sealed class Device : IDisposable
{
    static readonly string Root = FindRoot(AppContext.BaseDirectory);
    static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
    readonly Process server;
    readonly List<string> log = new();
    readonly string proxy;

    public Device()
    {
        server = Start("FinanceServer", "--urls http://127.0.0.1:0");
        server.OutputDataReceived += (_, e) => { lock (log) { log.Add(e.Data ?? ""); Monitor.PulseAll(log); } };
        server.BeginOutputReadLine();
        Requests(0, line => line.Contains("Now listening on: "));
        var listening = log.First(line => line.Contains("Now listening on: "));
        proxy = listening.Substring(listening.IndexOf("http://"));
        Rates = File.ReadLines(Path.Combine(Root, "stubs/FinanceServer/currencies.csv")).Skip(2).Select(l => l.Split(','))
            .ToDictionary(f => f[0], f => (double.Parse(f[1], CultureInfo.InvariantCulture), double.Parse(f[2], CultureInfo.InvariantCulture)));
    }

    /// <summary>Units of each currency per U.S. dollar, now and at the previous close.</summary>
    public Dictionary<string, (double Now, double Previous)> Rates { get; }

    public static string NewFolder() => Directory.CreateTempSubdirectory("currencies-").FullName;

    /// <summary>Runs the app on the device with its arguments (the storage folder, maybe --light), types the lines in, and returns all it printed.</summary>
    public (string Output, int ExitCode) Run(string folder, params string[] lines) => RunIn(null, folder, lines);

    /// <summary>The same, with the device started by another program, such as unshare.</summary>
    public (string Output, int ExitCode) RunIn(string wrapper, string folder, params string[] lines)
    {
        using var device = Start("PhoneHost", folder, wrapper);
        device.StandardInput.Write(string.Join("\n", lines.Append("quit")) + "\n");
        device.StandardInput.Close();
        var output = device.StandardOutput.ReadToEnd();
        device.WaitForExit();
        return (output, device.ExitCode);
    }

    /// <summary>The screens printed, each from its "== Page" line on.</summary>
    public static string[] Screens(string output) => output.Split("== ").Skip(1).ToArray();

    /// <summary>How many lines the stand-in has printed, to look for requests after that point.</summary>
    public int Mark() { lock (log) return log.Count; }

    /// <summary>Waits for the stand-in to print, from the mark on, as many lines that match, and fails after 30 seconds.</summary>
    public void Requests(int mark, Func<string, bool> match, int count = 1)
    {
        lock (log)
            while (log.Skip(mark).Count(match) < count)
                if (!Monitor.Wait(log, 30000)) throw new TimeoutException("fewer such requests than " + count);
    }

    Process Start(string project, string arguments, string wrapper = null)
    {
        var dll = Path.Combine(Root, "stubs", project, "bin", Configuration, "net10.0", project + ".dll");
        var command = (wrapper == null ? "" : wrapper + " ") + "dotnet " + dll + " " + arguments;
        var info = new ProcessStartInfo(command[..command.IndexOf(' ')], command[(command.IndexOf(' ') + 1)..])
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        if (proxy != null) info.Environment["http_proxy"] = proxy;
        info.Environment.Remove("LC_ALL");
        return Process.Start(info);
    }

    static string FindRoot(string folder) =>
        File.Exists(Path.Combine(folder, "Currencies.sln")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/')));

    public void Dispose() => server.Kill();
}
