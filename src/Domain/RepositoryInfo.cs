namespace Velreza.Gitnautica.Provider.Domain;

/// <summary>A repository as a profile's provider lists it.</summary>
public sealed class RepositoryInfo
{
    public string FullName { get; init; } = "";
    public string CloneUrl { get; init; } = "";
    public bool IsPrivate { get; init; }
    public string ProfileId { get; init; } = "";
}
