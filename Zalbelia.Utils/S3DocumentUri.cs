/*
 * Immutable pair of the bucket part and document key produced by AwsHelpers.Parse; a default
 * instance holds nulls.
 */
namespace Zalbelia.Utils;

public struct S3DocumentUri
{
    public string S3Bucket { get; }
    public string DocumentKey { get; }

    public S3DocumentUri(string s3Bucket, string documentKey)
    {
        S3Bucket = s3Bucket;
        DocumentKey = documentKey;
    }
}
