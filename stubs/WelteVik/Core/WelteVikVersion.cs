// Replaces the studio framework: the running build's version and branch.
using Newtonsoft.Json;

namespace WelteVikCore.Core;

public partial class WelteVikVersion
{
    [JsonProperty("version")] public string Version { get; init; } = "0.0.0";

    [JsonProperty("build_branch")] public string BuildBranch { get; init; } = "local";

    /// <summary>The text peers compare before joining: only builds with the same one can play together.</summary>
    public string NetworkString() => $"{BuildBranch}-{Version}";

    public override string ToString() => $"{Version} ({BuildBranch})";
}
