/*
 * Describes one named page size of a printer: its dimensions and four margins, all nullable so
 * absent values stay null instead of 0.
 */
namespace Zalbelia.CloudPrint.Model;

public class PrinterPageSize : BaseModel
{
    public string Name { get; set; }
    public Printer Printer { get; set; }
    public Organization Organization { get; set; }
    /// <summary>
    /// Nullable, so a size with no flag is distinct from one marked false.
    /// </summary>
    public bool? IsDefault { get; set; }
    public int? Width { get; set; }
    public int? Height { get; set; }
    public int? TopMargin100sInch { get; set; }
    public int? RightMargin100sInch { get; set; }
    public int? BottomMargin100sInch { get; set; }
    public int? LeftMargin100sInch { get; set; }
}
