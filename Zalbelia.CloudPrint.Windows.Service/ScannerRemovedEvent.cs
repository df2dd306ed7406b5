/*
 * Payload for OnScannerRemoved, holding the scanner whose context was just disconnected.
 */
using Zalbelia.CloudPrint.Model;

namespace Zalbelia.CloudPrint.Windows.Service;

public class ScannerRemovedEvent
{
    public readonly Scanner Scanner;

    public ScannerRemovedEvent(Scanner scanner)
    {
        Scanner = scanner;
    }

}
