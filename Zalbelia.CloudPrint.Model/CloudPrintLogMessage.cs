/*
 * Pairs a print-machine service with an exception message; both are required public fields, so
 * object initializers must set them.
 */
namespace Zalbelia.CloudPrint.Model
{
    public class CloudPrintLogMessage
    {
        public required PrintMachineService PrintMachineService;
        public required string ExceptionMessage;

    }
}
