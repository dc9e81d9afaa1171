using Velreza.Gitnautica.Provider.Domain;

namespace Velreza.Gitnautica.Provider.Application;

using Velreza.Result;

/// <summary>Keeps provider profiles and their tokens.</summary>
public interface IProfileStore
{
    Task<Result<IReadOnlyList<Profile>>> GetProfilesAsync(CancellationToken cancellationToken = default);
    Task<Result<string?>> GetTokenAsync(string profileId, CancellationToken cancellationToken = default);
    Task<Result> SaveProfileAsync(Profile profile, string? token, CancellationToken cancellationToken = default);
    Task<Result> RemoveProfileAsync(string profileId, CancellationToken cancellationToken = default);
}
