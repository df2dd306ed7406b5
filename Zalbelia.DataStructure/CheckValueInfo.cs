/*
 * Immutable pairing of a key with a display name and its parameters; both fall back to defaults so
 * consumers never see null.
 */
namespace Zalbelia.DataStructure {
    public readonly struct CheckValueInfo {
        public CheckValueInfo(string key,
                              string? showName = null,
                              Dictionary<string, object>? showNameParameters = null) {
            Key = key;
            ShowName = showName ?? key;
            // Missing parameters are replaced by an empty dictionary created with zero capacity.
            ShowNameParameters = showNameParameters ?? new(0);
        }

        public string Key { get; }
        public string ShowName { get; }
        public Dictionary<string, object> ShowNameParameters { get; }
    }
}
