/*
 * SHA-256 helpers that hash strings (encoded as UTF-8), byte arrays or streams. They return the
 * 32-byte digest or its 44-character Base64 text.
 */
using System.Security.Cryptography;
using System.Text;

namespace Zalbelia.DataStructure;

public static class SecurityUtilities
{
    public const int DEFAULT_KEY_LENGTH = 64;

    public static string Hash256Base64(string value)
    {
        return Convert.ToBase64String(Hash256(value));
    }

    public static byte[] Hash256(string value)
    {
        return Hash256(Encoding.UTF8.GetBytes(value));
    }

    public static byte[] Hash256(byte[] value)
    {
        // Each call creates its own SHA256 instance and disposes it at the end, so concurrent
        // callers share no hasher.
        using (var hash = SHA256.Create())
        {
            return hash.ComputeHash(value);
        }
    }

    public static byte[] Hash256(Stream inputStream)
    {
        using (var hash = SHA256.Create())
        {
            // Reads the stream from its current position to the end.
            return hash.ComputeHash(inputStream);
        }
    }

    public static String Hash256Base64(Stream inputStream)
    {
        using (var hash = SHA256.Create())
        {
            return Convert.ToBase64String(hash.ComputeHash(inputStream));
        }
    }
}
