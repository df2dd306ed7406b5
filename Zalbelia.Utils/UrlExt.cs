/*
 * Removes one trailing slash only, so "a//" becomes "a/"; a null url throws.
 */
namespace Zalbelia.Utils;

public static class UrlExt
{
    public static string FixUrl(string url)
    {
        if (url.EndsWith('/'))
        {
            return url[..(url.Length - 1)];
        }

        return url;
    }
}
