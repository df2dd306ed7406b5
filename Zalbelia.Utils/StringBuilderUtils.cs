/*
 * Drops the final character and returns the same builder for chaining; an empty builder throws
 * ArgumentOutOfRangeException.
 */
using System.Text;

namespace Zalbelia.Utils;

public static class StringBuilderUtils
{
    public static StringBuilder RemoveLast(this StringBuilder builder)
    {
        builder.Remove(builder.Length - 1, 1);
        return builder;
    }
}
