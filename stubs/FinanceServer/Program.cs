// Stand-in for the web finance services the app calls: quotes, a news feed and chart pictures, computed
// from currencies.csv (units of each currency per U.S. dollar, now and at the previous close). The app
// reaches it as its HTTP proxy; each request's path and query is written to standard output.
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
var invariant = CultureInfo.InvariantCulture;
var rates = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "currencies.csv")).Skip(2).Select(line => line.Split(','))
    .ToDictionary(f => f[0], f => (now: double.Parse(f[1], invariant), previous: double.Parse(f[2], invariant)));

// Units of "to" per "from", now and at the previous close.
(double last, double previous) Pair(string from, string to) =>
    (rates[to].now / rates[from].now, rates[to].previous / rates[from].previous);

app.Use(async (context, next) =>
{
    Console.WriteLine(context.Request.Path + context.Request.QueryString);
    await next();
});

// q=CURRENCY:EURUSD,CURRENCY:USDJPY,...: one object a known pair, fields in the order the app reads them.
app.MapGet("/finance/info", (string q) =>
{
    var time = DateTime.UtcNow.ToString("MMM d, h:mmtt 'GMT'", invariant);
    var quotes = q.Split(',').Select(s => s.Replace("CURRENCY:", ""))
        .Where(pair => pair.Length > 3 && rates.ContainsKey(pair[..3]) && rates.ContainsKey(pair[3..]))
        .Select((pair, i) =>
        {
            var (last, previous) = Pair(pair[..3], pair[3..]);
            var change = last - previous;
            return string.Create(invariant, $"{{\"id\": \"{i + 1}\",\"t\" : \"{pair}\",\"e\" : \"CURRENCY\",\"l\" : \"{last:0.0000}\",\"lt\" : \"{time}\",\"c\" : \"{change:+0.0000;-0.0000;0.0000}\",\"cp\" : \"{change / previous * 100:0.00}\"}}");
        }).ToList();
    return quotes.Count == 0 ? "" : "// [\n" + string.Join("\n,", quotes) + "\n]";
});

// q=CURRENCY:USD: an RSS 2.0 item for each other listed currency, telling how the asked one moved against it.
app.MapGet("/finance/company_news", (string q) =>
{
    var code = q.Replace("CURRENCY:", "");
    var items = rates.ContainsKey(code) ? rates.Keys.Where(k => k != code).Select(other =>
    {
        var (last, previous) = Pair(code, other);
        var percent = (last - previous) / previous * 100;
        return new XElement("item",
            new XElement("title", string.Create(invariant, $"{code} {(percent < 0 ? "falls" : "rises")} {Math.Abs(percent):0.00}% against {other}")),
            new XElement("description", string.Create(invariant, $"1 {code} = {last:0.0000} {other}, previous close {previous:0.0000}.")),
            new XElement("pubDate", DateTime.UtcNow.ToString("r")),
            new XElement("link", $"http://finance.example/news/{code}{other}"));
    }) : [];
    var feed = new XElement("rss", new XAttribute("version", "2.0"), new XElement("channel",
        new XElement("title", code + " news"), new XElement("link", "http://finance.example/news"), new XElement("description", code + " news"), items));
    return Results.Text(feed.ToString(), "application/rss+xml");
});

// Charts are not drawn: a blank PNG of the asked size, or a fixed one for /z.
app.MapGet("/t", (int width, int height) => Results.Bytes(Png(width, height), "image/png"));
app.MapGet("/z", () => Results.Bytes(Png(512, 288), "image/png"));

app.Run();

static byte[] Png(int width, int height)
{
    var pixels = new MemoryStream();
    using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true)) zlib.Write(new byte[(width + 1) * height]);
    var png = new MemoryStream();
    png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
    Chunk(png, "IHDR", [.. BigEndian(width), .. BigEndian(height), 8, 0, 0, 0, 0]);
    Chunk(png, "IDAT", pixels.ToArray());
    Chunk(png, "IEND", []);
    return png.ToArray();
}

static void Chunk(Stream png, string type, byte[] data)
{
    var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
    uint crc = 0xFFFFFFFF;
    foreach (var b in body)
    {
        crc ^= b;
        for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (0 - (crc & 1)));
    }
    png.Write(BigEndian(data.Length));
    png.Write(body);
    png.Write(BigEndian((int)~crc));
}

static byte[] BigEndian(int value) => [(byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value];
