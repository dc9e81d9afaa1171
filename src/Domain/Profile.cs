namespace Velreza.Gitnautica.Provider.Domain;

/// <summary>A provider account: which server it is on and, for Gitea, where that server is.</summary>
public sealed class Profile
{
    public string Id { get; init; } = "";
    public string DisplayName { get; init; } = "";
    public ProviderKind Provider { get; init; }
    public string? ApiBaseUrl { get; init; }
}
