using Velreza.Gitnautica.Provider.Domain;

namespace Velreza.Gitnautica.Provider.Application;

using Velreza.Result;

/// <summary>Lists the repositories a profile's user can see on its provider.</summary>
public interface IProviderApiClient
{
    Task<Result<IReadOnlyList<RepositoryInfo>>> ListRepositoriesAsync(Profile profile, string token, CancellationToken cancellationToken = default);
}
