/*
 * Holds a postal address with up to three street lines, city, province, country text and postal
 * codes, plus an optional numeric CountryId alongside the Country string.
 */
namespace Zalbelia.CloudPrint.Model;

public class Address : BaseModel {
    public string Line1 { get; set; }
    public string Line2 { get; set; }
    public string Line3 { get; set; }
    public string City { get; set; }
    public string Province { get; set; }
    public string Country { get; set; }
    public string PostalCode { get; set; }
    public string PostalCodeAdditional { get; set; }
    public int? CountryId { get; set; }
}
