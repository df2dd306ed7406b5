/*
 * Declares the machine-side print operations: listing printers and a printer's page sizes, finding
 * and recognising an Acrobat install, writing a stream to a temp file, and printing.
 */
using Zalbelia.CloudPrint.Model;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Zalbelia.CloudPrint.Interface
{
    public interface IMachinePrinterService
    {
        List<string> GetMachinePrintersNames();
        List<PrinterPageSize> GetMachinePrinterPageSize(string printerName);
        bool FindAcrobatLocation(out string path);
        bool IsAcrobat(string path);
        Task Print(PrintFileInfo printFileInfo);
        Task<string> WriteTempFile(string name, Stream stream);
        bool ServiceExists();
    }
}
