/*
 * Converts a Scanner model into MqttScanner settings, replacing missing values with empty strings
 * or port 0 and taking the topic from the API key.
 */
using Zalbelia.CloudPrint.Model;

namespace Zalbelia.CloudPrint.Windows.Service.MQTT;

public static class MqttScannerAdapter
{
    public static MqttScanner ToMqttScanner(this Scanner scanner)
    {
        return new(
            scanner.ClientId ?? string.Empty,
            GetTopic(scanner),
            scanner.IPAddress ?? string.Empty,
            scanner.Port.GetValueOrDefault()
        );
    }

    static string GetTopic(Scanner scanner)
    {
        string scannerTopic = scanner.APIKey ?? string.Empty;
        // Only one leading slash is dropped: "/a/b" becomes "a/b", and "//a" becomes "/a".
        if (scannerTopic.StartsWith('/'))
            scannerTopic = scannerTopic[1..^0];

        return scannerTopic;
    }

    public static bool TryGetMqttScanner(this Scanner scanner, out MqttScanner mqttScanner)
    {
        // A scanner that is not MQTT gives false and a null out value, so callers must check the
        // result before using it.
        if (scanner.Protocol != ScannerProtocol.MQTT)
        {
            mqttScanner = null!;
            return false;
        }

        mqttScanner = scanner.ToMqttScanner();

        return true;
    }
}
