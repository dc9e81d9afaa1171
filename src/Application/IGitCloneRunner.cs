using Velreza.Gitnautica.Provider.Domain;

namespace Velreza.Gitnautica.Provider.Application;

using Velreza.Result;

/// <summary>Clones a repository and adds its extra remotes; gives the clone's path.</summary>
public interface IGitCloneRunner
{
    Task<Result<string>> CloneAsync(CloneSpec spec, CancellationToken cancellationToken = default);
}
