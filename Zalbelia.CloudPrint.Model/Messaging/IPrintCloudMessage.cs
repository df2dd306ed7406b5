/*
 * Defines the message kinds and the contract every queue message shares: a settable Id and its
 * MessageType.
 */
namespace Zalbelia.CloudPrint.Model.Messaging;

public enum MessageType {
    PrintJob = 1,
    RefreshPrinters = 2,
    Ping = 3,
    FilePushJob = 4,
    FilePushChangeJob = 7

}

public interface IPrintCloudMessage {
    string Id { get; set; }
    /// <summary>
    /// Only a getter here; each implementing class adds a setter so deserialization can fill it.
    /// </summary>
    MessageType MessageType { get; }
}
