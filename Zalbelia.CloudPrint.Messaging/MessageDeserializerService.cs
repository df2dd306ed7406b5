/*
 * Turns a raw body of the form "<type number>_<json>" into a typed message. The number before the
 * underscore picks the message class, and Json.NET deserializes the rest into it.
 */
using Newtonsoft.Json;
using Zalbelia.CloudPrint.Model.Messaging;

namespace Zalbelia.CloudPrint.Messaging;

public class MessageDeserializerService
{
	public IPrintCloudMessage Message(string body)
	{
		int index = ParseMessageType(body, out var messageType);
		string json = body.Substring(index);
		switch (messageType)
		{
		case MessageType.Ping: return JsonConvert.DeserializeObject<PingReq>(json);
		case MessageType.PrintJob: return JsonConvert.DeserializeObject<PrinterJobReq>(json);
		case MessageType.RefreshPrinters: return JsonConvert.DeserializeObject<RefreshPrintersReq>(json);
		case MessageType.FilePushChangeJob: return JsonConvert.DeserializeObject<FilePushJobChangeReq>(json);

		// Casting the parsed number to MessageType does not check it, so any number without a case
		// ends up here.
		default: throw new UnknownMessageTypeException($"Unknown message type of {messageType}");
		}
	}

	private int ParseMessageType(string body, out MessageType messageType)
	{
		// The underscore must lie within the first 10 characters; if it is not found, IndexOf
		// returns -1 and the Substring below throws. For example, "3_{…}" gives i = 1 and type 3,
		// and the JSON starts at index 2.
		var i = body.IndexOf('_', 0, 10);

		var messageTypeStr = body.Substring(0, i);
		messageType = (MessageType)int.Parse(messageTypeStr);
		return i + 1;
	}
}
