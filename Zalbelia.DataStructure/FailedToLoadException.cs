/*
 * Message-only exception that ExpiringValue hands to requests made after a failed first load.
 */
namespace Zalbelia.DataStructure;

public class FailedToLoadException : Exception {
    public FailedToLoadException(string msg) : base(msg) {
        
    }
}
