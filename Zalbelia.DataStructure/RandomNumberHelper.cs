/*
 * Draws random integers and password strings from the cryptographic random number generator,
 * shared by all callers through one static instance.
 */
using System.Security.Cryptography;

namespace Zalbelia.DataStructure;

public static class RandomNumberHelper {
    private static RNGCryptoServiceProvider rngCryptoServiceProvider = new();

    public static int Next(int maxValue) {
        if (maxValue < 0) {
            throw new ArgumentException("Max value must be positive", nameof(maxValue));
        }
        
        var randomNumber = new byte[4];
        // Adding one makes maxValue inclusive: maxValue 5 takes the remainder modulo 6, giving 0
        // to 5. The unsigned type keeps int.MaxValue + 1 from overflowing.
        var actualMax = unchecked((uint) maxValue) + 1;
        
        rngCryptoServiceProvider.GetBytes(randomNumber);
        return (int) (BitConverter.ToUInt32(randomNumber, 0) % actualMax);
    }

    public static long Next(long maxValue) {
        if (maxValue < 0) {
            throw new ArgumentException("Max value must be positive", nameof(maxValue));
        }

        var randomNumber = new byte[8];

        rngCryptoServiceProvider.GetBytes(randomNumber);

        var actualMax = unchecked((ulong)maxValue) + 1;

        return (long) (BitConverter.ToUInt64(randomNumber, 0) % actualMax);
    }

    public static string SecurePassword(int length) {
        
        var secretNumber = new byte[length];
        rngCryptoServiceProvider.GetBytes(secretNumber);
        // Base64 of n bytes has 4*ceil(n/3) characters, so length 8 gives 12 characters cut to 8,
        // all from the Base64 alphabet.
        return Convert.ToBase64String(secretNumber).Substring(0, length);
    }
}
