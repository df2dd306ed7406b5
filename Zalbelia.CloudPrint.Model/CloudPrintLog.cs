/*
 * Describes one log entry with a required Type and Token, optional TokenData values, message and
 * stack trace.
 */
namespace Zalbelia.CloudPrint.Model;

public class CloudPrintLog
{
    public required string Type { get; set; }
    public required string Token { get; set; }
    public object[] TokenData { get; set; }
    public string Message { get; set; }
    public string StackTrace { get; set; }
}

/// <summary>
/// These are expression-bodied properties, not constants, so they can't appear in switch case
/// labels or attribute arguments.
/// </summary>
public static class CloudPrintLogType {
    public static string ErrorLog => "Error";
    public static string WarnLog => "Warning";
    public static string InfoLog => "Information";
}
