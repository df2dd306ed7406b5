/*
 * Uploads a local file to a single bucket under a key prefixed by the database id, and returns
 * "bucket/key".
 */
using Amazon.S3;
using Amazon.S3.Model;

namespace Zalbelia.CloudPrint.Messaging;

public class S3Helper
{
	private readonly AmazonS3Client amazonS3Client;
	private readonly string bucketName;
	private readonly int globalDbId;

	public S3Helper(AmazonS3Client amazonS3Client, string bucketName, int globalDbId)
	{
		this.amazonS3Client = amazonS3Client;
		this.bucketName = bucketName;
		this.globalDbId = globalDbId;
	}

	public async Task<string> UploadDocument(string filePath, CancellationToken cancellationToken = default)
	{
		// A missing file throws before any request is sent.
		if (!System.IO.File.Exists(filePath))
		{
			throw new Exception("File not found.");
		}

		var request = new PutObjectRequest()
		{
			FilePath = filePath,
			BucketName = bucketName,
			Key = GenerateKey(filePath)
		};
		await amazonS3Client.PutObjectAsync(request, cancellationToken);

		return $"{request.BucketName}/{request.Key}";
	}

	private string GenerateKey(string filePath)
	{
		var fileInfo = new FileInfo(filePath);
		// The key is "<id>/<new GUID><extension>", so id 7 and "scan.pdf" give "7/<guid>.pdf", and
		// a file with no extension gets no suffix. A new GUID per call makes each upload a new
		// object.
		return $"{globalDbId}/{Guid.NewGuid()}{fileInfo.Extension}";
	}
}
