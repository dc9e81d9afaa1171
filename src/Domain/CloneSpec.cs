namespace Velreza.Gitnautica.Provider.Domain;

/// <summary>What to clone, where to, and the remotes the clone gets by name.</summary>
public sealed class CloneSpec
{
    public string FullName { get; init; } = "";
    public string CloneUrl { get; init; } = "";
    public string TargetDirectory { get; init; } = "";
    public IReadOnlyDictionary<string, string> RemoteNameToUrl { get; init; } = new Dictionary<string, string>();
}
