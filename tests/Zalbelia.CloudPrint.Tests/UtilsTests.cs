/*
 * Checks helpers from Zalbelia.Utils and Zalbelia.DataStructure only through their visible
 * results. These cover the tagged JSON converter, enum value names, S3 path splitting, gzip
 * compression, date helpers, reflection helpers, and small string, hash and time-span helpers. The
 * private types are fixtures for the JSON and reflection tests.
 */
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zalbelia.DataStructure;
using Zalbelia.Utils;
using Zalbelia.Utils.Convert;

namespace Zalbelia.CloudPrint.Tests;

public class UtilsTests
{
    /// <summary>
    /// Every property uses ZalbeliaJsonType, so one object shows how dates, maps, sets, numbers and
    /// lists are written and read.
    /// </summary>
    private class Tagged
    {
        [JsonConverter(typeof(ZalbeliaJsonType))] public DateTime When { get; set; }
        [JsonConverter(typeof(ZalbeliaJsonType))] public DateOnly Day { get; set; }
        [JsonConverter(typeof(ZalbeliaJsonType))] public Dictionary<int, int> Counts { get; set; } = [];
        [JsonConverter(typeof(ZalbeliaJsonType))] public Dictionary<string, List<string>?> Lists { get; set; } = [];
        [JsonConverter(typeof(ZalbeliaJsonType))] public HashSet<string> Tags { get; set; } = [];
        [JsonConverter(typeof(ZalbeliaJsonType))] public int Copies { get; set; }
        [JsonConverter(typeof(ZalbeliaJsonType))] public List<string> Names { get; set; } = [];
    }

    private enum Shade
    {
        Light,
        /// <summary>
        /// Dark's JSON text is "very-dark"; Light has no attribute, so its member name is used.
        /// </summary>
        [EnumValue("very-dark")] Dark,
    }

    private class Painted
    {
        [JsonConverter(typeof(EnumValueJsonConvert<Shade>))] public Shade Shade { get; set; } = Shade.Dark;
    }

    /// <summary>
    /// Fixed has only a getter and Field is a field, so the expected list of settable paths leaves
    /// both out.
    /// </summary>
    private class Outer
    {
        public string Name { get; set; } = "";
        public Inner In { get; set; } = new();
        public List<int> Numbers { get; set; } = [];
        public DateTime When { get; set; }
        public string Fixed => "";
        public int Field = 1;
    }

    private class Inner
    {
        public int X { get; set; }
        /// <summary>
        /// Back points back to Outer; the expected paths stop at "In.Back" instead of expanding it
        /// again.
        /// </summary>
        public Outer? Back { get; set; }
    }

    [Fact]
    public void ZalbeliaJsonTypeRoundTripsDatesInUtcMapsAndSets()
    {
        // The Unspecified kind is read as local time and expected back as UTC; for example, in a
        // UTC+2 zone, 03:04:05 returns as 01:04:05 UTC.
        var wallClock = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Unspecified);
        var json = JsonConvert.SerializeObject(new Tagged
        {
            When = wallClock, Day = new DateOnly(2026, 2, 3), Counts = new() { [7] = 1 },
            Lists = new() { ["l"] = ["a", "b"], ["none"] = null }, Tags = ["x", "y"], Copies = 2, Names = ["n"],
        });

        var tagged = JObject.Parse(json);
        // A map is written as a tagged object with name, type and an array of [key, value] pairs,
        // so [7] = 1 becomes [[7,1]].
        Assert.Equal("{\"name\":\"custom##\",\"type\":\"Map\",\"value\":[[7,1]]}", tagged["Counts"]!.ToString(Formatting.None));
        Assert.Equal("Set", (string)tagged["Tags"]!["type"]!);
        var back = JsonConvert.DeserializeObject<Tagged>(json)!;
        // Kind and value are compared together, so a correct time with the wrong kind still fails.
        Assert.Equal((DateTimeKind.Utc, TimeZoneInfo.ConvertTimeToUtc(wallClock, TimeZoneInfo.Local)), (back.When.Kind, back.When));
        Assert.Equal(new DateOnly(2026, 2, 3), back.Day);
        Assert.Equal(new Dictionary<int, int> { [7] = 1 }, back.Counts);
        Assert.Equal(["a", "b"], back.Lists["l"]);
        // A null list inside the map must survive the round trip as null.
        Assert.Null(back.Lists["none"]);
        Assert.Equal(["x", "y"], back.Tags);
        Assert.Equal(2, back.Copies);
        Assert.Equal(["n"], back.Names);
    }

    [Fact]
    public void EnumValuesUseTheirAttributeNameAndUnknownTextKeepsTheValue()
    {
        Assert.Equal("{\"Shade\":\"very-dark\"}", JsonConvert.SerializeObject(new Painted()));
        Assert.Equal("{\"Shade\":\"Light\"}", JsonConvert.SerializeObject(new Painted { Shade = Shade.Light }));
        // Reading ignores case, so "VERY-DARK" gives Dark and "light" gives Light.
        Assert.Equal(Shade.Dark, JsonConvert.DeserializeObject<Painted>("{\"Shade\":\"VERY-DARK\"}")!.Shade);
        Assert.Equal(Shade.Light, JsonConvert.DeserializeObject<Painted>("{\"Shade\":\"light\"}")!.Shade);
        // With duplicate keys, the first Shade value is expected to stand, whether the later one
        // is a name or a number.
        Assert.Equal(Shade.Light, JsonConvert.DeserializeObject<Painted>("{\"Shade\":\"Light\",\"Shade\":\"Dark\"}")!.Shade);
        Assert.Equal(Shade.Light, JsonConvert.DeserializeObject<Painted>("{\"Shade\":\"light\",\"Shade\":1}")!.Shade);

        var lookup = EnumValueLookup<Shade>.Create();
        Assert.True(lookup.TryGet("very-dark", out Shade dark) && dark == Shade.Dark);
        // An undefined value such as 9 has no text, so TryGet reports false.
        Assert.False(lookup.TryGet((Shade)9, out string _));
    }

    [Fact]
    public void AwsHelpersSplitTheBucketFromTheKeyOrSayWhichBucketIsMissing()
    {
        // The first path segment becomes the bucket and the rest the key, even though the given
        // name differs in case and has no prefix.
        var document = AwsHelpers.Parse("Cloud-Print", "qae-cloud-print/42/a/Invoice-March.PDF");
        Assert.Equal(("qae-cloud-print", "42/a/Invoice-March.PDF"), (document.S3Bucket, document.DocumentKey));

        // A first segment that does not match throws, carrying both the path and the expected
        // bucket name.
        var error = Assert.Throws<S3DocumentParseException>(() => AwsHelpers.Parse("cloud-print", "other/42/a.pdf"));
        Assert.Equal(("other/42/a.pdf", "cloud-print"), (error.Uri, error.BucketName));
    }

    [Fact]
    public void CompressionRoundTripsAndRefusesDataThatIsNotGzip()
    {
        // 200 copies of a 9-character phrase make 1800 bytes, which must compress to fewer than
        // 450.
        var text = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("print me ", 200)));
        var compressed = text.Compress();
        Assert.True(compressed.Length < text.Length / 4);
        Assert.Equal(text, compressed.Decompress());
        // Plain bytes are not gzip, so decompressing them must throw InvalidDataException.
        Assert.Throws<InvalidDataException>(() => text.Decompress());
    }

    [Fact]
    public void DateHelpersClampRoundAndCompareBySecond()
    {
        // Dates are clamped to the range 1753-01-01 through 9999-12-31, and null stays null.
        Assert.Equal(new DateTime(1753, 1, 1), new DateTime(1600, 5, 5).ToSafeDateTime());
        Assert.Equal(new DateTime(9999, 12, 31), DateTime.MaxValue.ToSafeDateTime());
        Assert.Null(((DateTime?)null).ToSafeDateTime());
        var moment = new DateTime(2026, 5, 6, 7, 8, 9, 10, DateTimeKind.Local);
        Assert.Equal(moment, moment.Max(moment.AddDays(-1)));
        Assert.Equal((new DateTime(2026, 5, 6), "2026-05-06"), (moment.ToMidnight(), moment.ToIsoDate()));
        // SetUtc changes only the Kind; the clock hour stays the same.
        Assert.Equal((DateTimeKind.Utc, moment.Hour), (moment.SetUtc().Kind, moment.SetUtc().Hour));
        Assert.Equal(DateTimeKind.Local, moment.SetUtc().SetLocal().Kind);

        // DateTimeSecond compares by whole second: 10 ms and 510 ms fall in the same second, so
        // the result is 0.
        Assert.Equal(0, DateTimeExt.DateTimeSecond.Compare(moment, moment.AddMilliseconds(500)));
        Assert.Equal(-1, DateTimeExt.DateTimeSecond.Compare(moment, moment.AddSeconds(3)));
        Assert.Equal(1, DateTimeExt.DateTimeSecond.Compare(moment.AddSeconds(3), moment));
    }

    [Fact]
    public void ReflectionHelperFindsAttributedTypesPathsAndSetters()
    {
        // Searches the Zalbelia.DataStructure namespace for types that carry
        // JsonConverterAttribute.
        var found = ReflectionHelper.GetTypeForAttribute(typeof(JsonConverterAttribute), "Zalbelia.DataStructure").ToList();
        Assert.Contains(typeof(IResultMonad<>), found);
        Assert.Contains(typeof(IResultValue<>), found);

        // Paths follow declaration order, and the nested Inner properties appear as dotted paths.
        Assert.Equal(["Name", "In.X", "In.Back", "Numbers", "When"], ReflectionHelper.GetAllSettableFieldsPath<Outer>());
        Assert.Equal("In.X", ReflectionHelper.GetFieldPathString((Outer o) => o.In.X));
        var outer = new Outer();
        ReflectionHelper.ToSetter((Outer o) => o.Name).Invoke(outer, "set");
        Assert.Equal("set", outer.Name);
        // A setter for a field is refused, and so is a path that ends in a method call.
        Assert.Throws<ArgumentException>(() => ReflectionHelper.ToSetter((Outer o) => o.Field));
        Assert.Throws<ArgumentException>(() => ReflectionHelper.GetPathArray((Outer o) => o.Name.Trim()));

        Assert.Equal((true, true, false), (typeof(string).IsNullable(), typeof(int?).IsNullable(), typeof(int).IsNullable()));
        // Index 1 is Dictionary's second type argument; List has only one, so index 1 fails.
        Assert.True(typeof(Dictionary<string, int>).TryGetGenericType(1, out var second) && second == typeof(int));
        Assert.False(typeof(List<int>).TryGetGenericType(1, out _));
        Assert.Equal((true, false), (typeof(List<int>).IsReadonlyList(), typeof(HashSet<int>).IsReadonlyList()));
    }

    [Fact]
    public void SmallHelpersParseTrimHashAndBound()
    {
        // A blank string gives an empty array, and a piece that is not a number throws.
        Assert.Equal([1, 2, 3], QueryParams.ParseArrayInt("1,2,3"));
        Assert.Empty(QueryParams.ParseArrayInt(" "));
        Assert.Throws<ArgumentException>(() => QueryParams.ParseArrayInt("1,x"));
        // FixUrl removes a trailing slash and leaves a URL without one unchanged.
        Assert.Equal(("http://host/api", "http://host/api"), (UrlExt.FixUrl("http://host/api/"), UrlExt.FixUrl("http://host/api")));
        Assert.Equal("a,b", new StringBuilder("a,b,").RemoveLast().ToString());

        // Hashing the string and hashing a stream of the same bytes must both give this Base64
        // text.
        const string abc = "ungWv48Bz+pBQUDeXa4iI7ADYaOWF3qctBD/YfIAFa0=";
        Assert.Equal(abc, SecurityUtilities.Hash256Base64("abc"));
        Assert.Equal(abc, SecurityUtilities.Hash256Base64(new MemoryStream("abc"u8.ToArray())));
        // MaxHours raises a span to at least the given hours, so 30 min becomes 1 h while 2 h
        // stays 2 h; Min returns the shorter span.
        Assert.Equal(TimeSpan.FromHours(1), TimeSpan.FromMinutes(30).MaxHours(1));
        Assert.Equal(TimeSpan.FromHours(2), TimeSpan.FromHours(2).MaxHours(1));
        Assert.Equal(TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(30).Min(TimeSpan.FromMinutes(20)));
    }
}
