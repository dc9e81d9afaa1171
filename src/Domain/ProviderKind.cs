namespace Velreza.Gitnautica.Provider.Domain;

/// <summary>The kind of server a profile talks to.</summary>
public enum ProviderKind
{
    GitHub,
    Gitea
}
