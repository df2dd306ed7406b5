/*
 * Keeps the last known scanner list by UniversalId and reports how a new list differs from it.
 * Update removes cached scanners missing from the new list and adds ones not yet cached. It then
 * replaces cached ones whose address, port, API key or client id changed, returning each of the
 * three groups as an array.
 */
namespace Zalbelia.CloudPrint.Windows.Service;

public class ScannerCollection
{
    private readonly Dictionary<Guid, Model.Scanner> ScannersCache = new();

    public void Update(IReadOnlyList<Model.Scanner> scanners,
        out IReadOnlyList<Model.Scanner> addedScanners,
        out IReadOnlyList<Model.Scanner> removedScanners,
        out IReadOnlyList<Model.Scanner> changedScanners)
    {
        // Order matters: the change step runs after adding, when each new scanner is compared with
        // itself, so it is never also reported as changed.
        RemoveScannersFromCache(scanners, out removedScanners);
        AddScannersToCache(scanners, out addedScanners);
        ChangeScannersToCache(scanners, out changedScanners);
    }

    private void RemoveScannersFromCache(IReadOnlyList<Model.Scanner> scanners,
        out IReadOnlyList<Model.Scanner> removedScanners)
    {
        var scannersIds = new HashSet<Guid>(scanners.Select(scanner => scanner.UniversalId));
        removedScanners = ScannersCache.Values.Where(scanner => !scannersIds.Contains(scanner.UniversalId)).ToArray();
        foreach (var removedScanner in removedScanners)
        {
            ScannersCache.Remove(removedScanner.UniversalId);
        }
    }

    private void AddScannersToCache(IReadOnlyList<Model.Scanner> scanners,
        out IReadOnlyList<Model.Scanner> addedScanners)
    {
        // The filter is evaluated in full before the loop adds anything. If the new list repeats
        // an uncached UniversalId, both copies pass and the second Dictionary.Add throws.
        addedScanners = scanners.Where(scanner => !ScannersCache.ContainsKey(scanner.UniversalId)).ToArray();
        foreach (var addedScanner in addedScanners)
        {
            ScannersCache.Add(addedScanner.UniversalId, addedScanner);
        }
    }

    private void ChangeScannersToCache(IReadOnlyList<Model.Scanner> scanners,
        out IReadOnlyList<Model.Scanner> changedScanners)
    {
        changedScanners = scanners.Where(scanner =>
        {
            if (!ScannersCache.TryGetValue(scanner.UniversalId, out var cachedScanner))
            {
                return false;
            }

            return HasScannerChanged(cachedScanner, scanner);
        }).ToArray();
        
        foreach (var changedScanner in changedScanners)
        {
            ScannersCache[changedScanner.UniversalId] = changedScanner;
        }
    }

    private static bool HasScannerChanged(Model.Scanner previousScanner, Model.Scanner currentScanner)
    {
        // Only these four fields count. For example, a scanner with the same address and port but
        // a new APIKey is reported as changed and replaces the cached object.
        return previousScanner.IPAddress != currentScanner.IPAddress
               || previousScanner.Port != currentScanner.Port
               || previousScanner.APIKey != currentScanner.APIKey
               || previousScanner.ClientId != currentScanner.ClientId;
    }
}
