/*
 * Bundles the values for one print request into an immutable struct whose four properties can be
 * set only through the constructor.
 */
namespace Zalbelia.CloudPrint.Interface
{
    public readonly struct PrintFileInfo
    {
        public string Printer { get; }

        public string File { get; }

        public string PdfConverterLocation { get; }

        public int Copies { get; }

        /// <summary>
        /// A default PrintFileInfo skips this constructor, leaving every string null and Copies
        /// zero.
        /// </summary>
        public PrintFileInfo(string printer, string file, string pdfConverterLocation, int copies)
        {
            Printer = printer;
            File = file;
            PdfConverterLocation = pdfConverterLocation;
            Copies = copies;
        }
    }
}
