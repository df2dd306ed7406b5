/*
 * Holds AWS-related constants, an environment check, and a parser that splits a document URI into
 * a bucket part and a key at the first slash after the bucket name.
 */
namespace Zalbelia.Utils;

public static class AwsHelpers
{
    public const string SSO_PROFILE = "sandbox";

    public const string ZALBELIA_EXPORT_ELITE = "zalbeliaExpertElite";

    /// <summary>
    /// True whenever AWS_EXECUTION_ENV is set to a non-blank value.
    /// </summary>
    public static bool IsEc2 => !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("AWS_EXECUTION_ENV"));

    public static S3DocumentUri Parse(string bucketName, string documentUri)
    {
        bucketName = bucketName.ToLower();

        var bucketPos = documentUri.IndexOf(bucketName, StringComparison.OrdinalIgnoreCase);
        if (bucketPos < 0)
            throw new S3DocumentParseException(documentUri, bucketName);
        var slashPos = documentUri.IndexOf("/", bucketPos + bucketName.Length);
        if (slashPos < 0)
            throw new S3DocumentParseException(documentUri, bucketName);
        var s3Bucket = documentUri.Substring(0, slashPos);
        var documentKey = documentUri.Substring(slashPos + 1);
        return new S3DocumentUri(s3Bucket, documentKey);
    }
}
