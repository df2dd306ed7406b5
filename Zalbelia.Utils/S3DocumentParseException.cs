/*
 * Thrown by AwsHelpers.Parse when the bucket name is missing from the URI or has no slash after
 * it. The message names the bucket in both cases, and both inputs are kept as properties.
 */
namespace Zalbelia.Utils;

public class S3DocumentParseException : Exception
{
    public string Uri { get; }

    public string BucketName { get; }

    public S3DocumentParseException(string uri, string bucketName) : base($"Unable to find the bucket {bucketName} in uri {uri}")
    {
        Uri = uri;
        BucketName = bucketName;
    }
}
