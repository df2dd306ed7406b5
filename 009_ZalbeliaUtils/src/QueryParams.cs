namespace Zalbelia.Utils;

public static class QueryParams
{
    public const string QUERY = "q";
    public const string PAGE = "p";
    public const string PAGE_SIZE = "ps";
    public const string COLUMN = "c";
    public const string FILTER = "f";

    public static IReadOnlyList<int> ParseArrayInt(string s)
    {
        if (string.IsNullOrWhiteSpace(s))
            return Array.Empty<int>();

        var p = s.Split(",");

        var i = new List<int>(p.Length);

        foreach (var d in p)
        {
            if (int.TryParse(d, out var n))
                i.Add(n);
            else
                throw new ArgumentException($"Expected the value to be numeric {s}", nameof(s));
        }

        return i;
    }
}
