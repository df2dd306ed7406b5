/*
 * Short query-string key names and a parser for comma-separated integer lists.
 */
namespace Zalbelia.Utils;

public static class QueryParams
{
    public const string QUERY = "q";
    public const string PAGE = "p";
    public const string PAGE_SIZE = "ps";
    public const string COLUMN = "c";
    public const string FILTER = "f";

    /// <summary>
    /// Example: "3,1,2" gives [3,1,2], and " 4 , 5" gives [4,5] because int.TryParse accepts
    /// surrounding spaces. "1,,2" or "1,a" throws ArgumentException, and null or blank gives an
    /// empty array.
    /// </summary>
    public static IReadOnlyList<int> ParseArrayInt(string s)
    {
        if (string.IsNullOrWhiteSpace(s))
            return Array.Empty<int>();

        var parts = s.Split(",");

        var values = new List<int>(parts.Length);

        foreach (var part in parts)
        {
            if (int.TryParse(part, out var value))
                values.Add(value);
            else
                throw new ArgumentException($"Expected the value to be numeric {s}", nameof(s));
        }

        return values;
    }
}
