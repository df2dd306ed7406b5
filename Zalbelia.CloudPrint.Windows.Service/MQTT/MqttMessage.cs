/*
 * An immutable record of one received MQTT message, carrying the owning scanner's UniversalId
 * along with the topic and payload it arrived with.
 */
using System;

namespace Zalbelia.CloudPrint.Windows.Service.MQTT;

public class MqttMessage
{
    public readonly Guid ScannerId;
    public readonly string Topic;
    public readonly string Payload;

    public MqttMessage(Guid scannerId, string topic, string payload)
    {
        ScannerId = scannerId;
        Topic = topic;
        Payload = payload;
    }
}
