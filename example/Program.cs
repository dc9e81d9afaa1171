// The calling program's part: dotnet run --project example -- REPOS WORK TOKEN
// Saves a GitHub and a Gitea profile with TOKEN, lists every stored profile's repositories from the
// stand-in (which serves REPOS and accepts "example-token"), clones each into WORK/clones/<profile id>
// with the other profiles' listings of it as extra remotes, then removes the Gitea profile.
using Velreza.Gitnautica.Provider.Application;
using Velreza.Gitnautica.Provider.Domain;
using Velreza.Gitnautica.Provider.Infrastructure;
using Velreza.Gitnautica.Provider.Stubs;

if (args.Length != 3)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- REPOS WORK TOKEN");
    return 2;
}
var (repos, work, token) = (args[0], args[1], args[2]);

IProfileStore store = new ProfileFileStore(Path.Combine(work, "profiles.json"));
var saved = await store.SaveProfileAsync(new Profile { Id = "github", DisplayName = "GitHub", Provider = ProviderKind.GitHub }, token);
if (saved.IsSuccess)
    saved = await store.SaveProfileAsync(new Profile { Id = "gitea", DisplayName = "Gitea", Provider = ProviderKind.Gitea, ApiBaseUrl = "http://gitea.localhost/" }, token);
var profiles = await store.GetProfilesAsync();
if (!saved.IsSuccess || !profiles.IsSuccess)
{
    Console.Error.WriteLine((saved.Failure ?? profiles.Failure)!.Message);
    return 1;
}

IProviderApiClient client = new ProviderApiClient(new HttpClient(new ProviderApiStandIn(repos, "example-token")));
var listed = new List<RepositoryInfo>();
foreach (var profile in profiles.Value!)
{
    var profileToken = await store.GetTokenAsync(profile.Id);
    if (profileToken.Value == null)
    {
        Console.WriteLine($"{profile.Id}: {profileToken.Failure?.Message ?? "no token"}");
        continue;
    }
    var repositories = await client.ListRepositoriesAsync(profile, profileToken.Value);
    if (!repositories.IsSuccess)
    {
        Console.WriteLine($"{profile.Id}: {repositories.Failure!.Message}");
        continue;
    }
    foreach (var repo in repositories.Value!)
        Console.WriteLine($"{repo.ProfileId} {repo.FullName} private={repo.IsPrivate} {repo.CloneUrl}");
    listed.AddRange(repositories.Value!);
}

IGitCloneRunner runner = new GitCloneRunner();
foreach (var repo in listed)
{
    var remotes = listed.Where(other => other.FullName == repo.FullName && other.ProfileId != repo.ProfileId)
        .ToDictionary(other => other.ProfileId, other => other.CloneUrl);
    remotes["origin"] = repo.CloneUrl;
    var spec = new CloneSpec { FullName = repo.FullName, CloneUrl = repo.CloneUrl, TargetDirectory = Path.Combine(work, "clones", repo.ProfileId), RemoteNameToUrl = remotes };
    var cloned = await runner.CloneAsync(spec);
    Console.WriteLine(cloned.IsSuccess ? $"cloned {cloned.Value}" : $"{repo.ProfileId} {repo.FullName}: {cloned.Failure!.Message}");
}

var removed = await store.RemoveProfileAsync("gitea");
var left = await store.GetProfilesAsync();
if (!removed.IsSuccess || !left.IsSuccess)
{
    Console.Error.WriteLine((removed.Failure ?? left.Failure)!.Message);
    return 1;
}
Console.WriteLine($"profiles left: {string.Join(", ", left.Value!.Select(p => p.Id))}");
return 0;
