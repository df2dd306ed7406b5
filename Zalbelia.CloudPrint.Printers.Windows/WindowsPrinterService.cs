using Zalbelia.CloudPrint.Interface;
using Zalbelia.CloudPrint.Model;
using System.Diagnostics;
using System.Drawing.Printing;
using System.ServiceProcess;

namespace Zalbelia.CloudPrint.Printers.Windows
{
    /// <summary>
    /// Shell interactions with the machine printers
    /// </summary>
    public class WindowsPrinterService : IMachinePrinterService
    {
        //https://bytescout.com/blog/2017/02/c-print-silently-assign-printer.html
        //https://www.adobe.com/devnet-docs/acrobatetk/tools/AppSDK/CommandLine.html

        #region [Properties]

        private const string DEFAULT_LOCATION = @"C:\Program Config\Adobe\Acrobat DC\Acrobat";
        private const string ADOBE_ACROBAT = @"Acrobat.exe";
        private const string SERVICE_NAME = "ZalbeliaCloudPrint";

        #endregion [Properties]

        #region [ Interface Methods ]

        /// <summary>
        /// Returns all machine printers that can be imported
        /// </summary>
        /// <returns></returns>
        public List<string> GetMachinePrintersNames()
        {
            var printerNames = new List<string>();
            var printers = PrinterSettings.InstalledPrinters;
            foreach (var printer in printers)
            {
                if (ImportPrinter(printer.ToString()))
                {
                    printerNames.Add(printer.ToString());
                }
            }
            return printerNames;
        }

        /// <summary>
        /// Checks if this printer can be imported
        /// </summary>
        /// <param name="name"></param>
        /// <returns>true if printer is going to be imported</returns>
        public static bool ImportPrinter(string name)
        {
            return !(name.Contains("(redirected", StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Gets the default paper size of a machine named printer
        /// </summary>
        /// <param name="printerName"></param>
        /// <returns></returns>
        public List<Model.PrinterPageSize> GetMachinePrinterPageSize(string printerName)
        {
            // Specify the printer to use.
            PrinterSettings settings = new PrinterSettings();
            settings.PrinterName = printerName;

            //Test to see if the PrinterName requested was found on the system.
            if (settings.IsValid)
            {
                var ret = new List<Model.PrinterPageSize>();
                //Name of the PaperSize that defaults with the printer.
                string defaultPaperName = settings.DefaultPageSettings.PaperSize.PaperName;

                var margins = settings.DefaultPageSettings.Margins;
                //find the default paper among the available papers...
                for (int i = 0; i < settings.PaperSizes.Count; i++)
                {
                    PaperSize paperSize = settings.PaperSizes[i];
                    if (defaultPaperName == paperSize.PaperName)
                    {
                        var pageSize = new Model.PrinterPageSize()
                        {
                            Name = paperSize.PaperName,
                            IsDefault = defaultPaperName == paperSize.PaperName,
                            Width = paperSize.Width,
                            Height = paperSize.Height,
                            TopMargin100sInch = margins.Top,
                            RightMargin100sInch = margins.Right,
                            BottomMargin100sInch = margins.Bottom,
                            LeftMargin100sInch = margins.Left
                        };
                        ret.Add(pageSize);
                    }
                }
                return ret;
            }
            return new List<Model.PrinterPageSize>();
        }

        /// <summary>
        /// Finds the location of the acrobat file
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool FindAcrobatLocation(out string path)
        {
            path = $"{DEFAULT_LOCATION}{Path.DirectorySeparatorChar}{ADOBE_ACROBAT}";
            return File.Exists(path);
        }

        /// <summary>
        /// Checks if the service is installed
        /// </summary>
        /// <returns></returns>
        public bool ServiceExists() => ServiceController.GetServices().Any(s => s.ServiceName == SERVICE_NAME);

        /// <summary>
        /// Gets a value indicating whether the adobe acrobat file exists at the given path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool IsAcrobat (string path)
        {
            return File.Exists(path);
        }

        public Task Print(PrintFileInfo printFileInfo)
        {
            for (int i = 0; i < printFileInfo.Copies; i++)
            {
                // If the file is a pdf then use the pdf converter
                var fi = new FileInfo(printFileInfo.File);
                switch (fi.Extension.ToLowerInvariant())
                {
                    case ".pdf":
                        PrintUsingPdfConverter(printFileInfo);
                        break;
                    default:
                        PrintUsingPrintTo(printFileInfo);
                        break;
                }
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// Print a file using the pdf converter
        /// </summary>
        /// <param name="printFileInfo"></param>
        private static void PrintUsingPdfConverter(PrintFileInfo printFileInfo)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = printFileInfo.PdfConverterLocation,
                UseShellExecute = false,
                CreateNoWindow = true,
                ErrorDialog = false,
                WindowStyle = ProcessWindowStyle.Hidden
            };
            startInfo.ArgumentList.Add("-print-to");
            startInfo.ArgumentList.Add(printFileInfo.Printer ?? string.Empty);
            startInfo.ArgumentList.Add(printFileInfo.File ?? string.Empty);
            var process = Process.Start(startInfo);

            if (process != null)
            {
                process.EnableRaisingEvents = true;
                if (!process.HasExited && process.WaitForExit(new TimeSpan(0, 1, 0)))
                {
                    _ = process.ExitCode;
                }
                if (!process.HasExited)
                {
                    // try to kill it!
                    try { process.Kill(); }
                    catch (Exception) { }
                }
                process.Dispose();
            }
        }

        /// <summary>
        /// Print the file using the default system printing facility
        /// </summary>
        /// <param name="printFileInfo"></param>
        private static void PrintUsingPrintTo(PrintFileInfo printFileInfo)
        {
            var process = Process.Start(new ProcessStartInfo
            {
                FileName = printFileInfo.File,
                Verb = "printto",
                UseShellExecute = true,
                CreateNoWindow = true,
                ErrorDialog = false,
                Arguments = "\"" + printFileInfo.Printer?.Replace("\"", string.Empty) + "\""
            });
            if (process != null)
            {
                process.EnableRaisingEvents = true;
                if (!process.HasExited && process.WaitForExit(new TimeSpan(0, 0, 10)))
                {
                    _ = process.ExitCode;
                }
                if (!process.HasExited)
                {
                    // try to kill it!
                    try { process.Kill(); }
                    catch (Exception) { }
                }
                process.Dispose();
            }
        }

        /// <summary>
        /// Writes a temp file on disk
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public async Task<string> WriteTempFile(string name, Stream stream)
        {
            var tempDir = Path.TrimEndingDirectorySeparator(Path.GetFullPath(Path.GetTempPath())) + Path.DirectorySeparatorChar;
            var tempPath = Path.GetFullPath(Path.Combine(tempDir, name));
            if (!tempPath.StartsWith(tempDir, StringComparison.OrdinalIgnoreCase) || tempPath.Length == tempDir.Length)
            {
                throw new ArgumentException("The file name must refer to a file inside the temp folder.", nameof(name));
            }
            await using var outStream = File.Open(tempPath, FileMode.Create);
            await stream.CopyToAsync(outStream);
            return tempPath;
        }

        #endregion [ Interface Methods ]
    }
}
