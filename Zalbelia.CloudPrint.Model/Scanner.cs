/*
 * A scanner attached to a print-machine service, reached by IP address and optional port with an
 * API key and client id over a chosen protocol.
 */
namespace Zalbelia.CloudPrint.Model;

using System;
public enum ScannerProtocol {
    Unknown,
    TCP,
    MQTT,
}

public class Scanner : BaseModel
{
    public string Name { get; set; }
    public Organization Organization { get; set; }
    public PrintMachineService PrintMachineService { get; set; }
    public Guid UniversalId { get; set; }
    public string IPAddress { get; set; }
    public int? Port { get; set; }
    public string APIKey { get; set; }
    public string ClientId { get; set; }
    /// <summary>
    /// Unknown is the enum's 0 value, so a scanner whose protocol is never set reads as Unknown.
    /// </summary>
    public ScannerProtocol Protocol { get; set; }
    public bool Hidden { get; set; }
}
