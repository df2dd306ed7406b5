/*
 * Wraps one SQS queue: Receive long-polls for a batch of messages, and Delete removes a batch of
 * messages by their receipt handles.
 */
using Amazon.SQS;
using Amazon.SQS.Model;

namespace Zalbelia.CloudPrint.Messaging;

public class SqsHelper
{
	private readonly AmazonSQSClient amazonSqsClient;
	private readonly string queueUrl;

	public SqsHelper(AmazonSQSClient amazonSqsClient, string queueUrl)
	{
		this.amazonSqsClient = amazonSqsClient;
		this.queueUrl = queueUrl;
	}

	public async Task<List<Message>> Receive(CancellationToken cancellationToken)
	{
		// Waits up to 2 seconds for messages and asks for at most 10, the SQS per-receive maximum.
		var receiveMessageRequest = new ReceiveMessageRequest(queueUrl) {WaitTimeSeconds = 2, MaxNumberOfMessages = 10};

		var response = await amazonSqsClient.ReceiveMessageAsync(receiveMessageRequest, cancellationToken);

		// A null response or a null message list becomes an empty list.
		return response?.Messages ?? new List<Message>(0);
	}

	public async Task Delete(CancellationToken token, List<Message> messagesDelete)
	{
		// An empty list returns without calling SQS.
		if (!messagesDelete.Any())
		{
			return;
		}

		var entries = new List<DeleteMessageBatchRequestEntry>(messagesDelete.Count);

		int i = 0;
		foreach (var visibleMessage in messagesDelete)
		{
			// Batch entry ids only need to be unique within the request, so 0, 1, 2… are used,
			// while the receipt handle identifies the message.
			entries.Add(new DeleteMessageBatchRequestEntry {Id = (i++).ToString(), ReceiptHandle = visibleMessage.ReceiptHandle});
		}

		await amazonSqsClient.DeleteMessageBatchAsync(new DeleteMessageBatchRequest(queueUrl, entries), token);
	}
}
