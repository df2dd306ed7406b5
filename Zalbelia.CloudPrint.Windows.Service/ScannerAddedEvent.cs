/*
 * Payload for OnScannerAdded, holding the scanner whose context was just created.
 */
using Zalbelia.CloudPrint.Model;

namespace Zalbelia.CloudPrint.Windows.Service;

public class ScannerAddedEvent
{
    public readonly Scanner Scanner;

    public ScannerAddedEvent(Scanner scanner)
    {
        Scanner = scanner;
    }
}
