namespace Zalbelia.Utils;

public static class UrlExt
{
    public static string FixUrl(string url)
    {
        if (url[^1] == '/')
        {
            return url[..(url.Length - 1)];
        }

        return url;
    }
}
