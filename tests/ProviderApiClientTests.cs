using Velreza.Gitnautica.Provider.Domain;
using Velreza.Gitnautica.Provider.Infrastructure;
using Velreza.Gitnautica.Provider.Stubs;
using Xunit;

namespace Velreza.Gitnautica.Provider.Tests;

/// <summary>ProviderApiClient over the stand-in for the GitHub and Gitea APIs.</summary>
public sealed class ProviderApiClientTests
{
    private readonly string _root = Directory.CreateTempSubdirectory().FullName;

    [Fact]
    public async Task ListsAllGitHubPages()
    {
        MakeRepositories(101);
        File.Create(Path.Combine(_root, "owner", "repo042", "private")).Dispose();
        var result = await Client("secret").ListRepositoriesAsync(new Profile { Id = "hub", Provider = ProviderKind.GitHub }, "secret");

        Assert.True(result.IsSuccess, result.Failure?.Message);
        var repos = result.Value!;
        Assert.Equal(101, repos.Count);
        Assert.Equal("owner/repo100", repos[100].FullName);
        Assert.Equal(Path.Combine(_root, "owner", "repo100"), repos[100].CloneUrl);
        Assert.Equal(["owner/repo042"], repos.Where(r => r.IsPrivate).Select(r => r.FullName));
        Assert.All(repos, r => Assert.Equal("hub", r.ProfileId));
    }

    [Fact]
    public async Task ListsAllGiteaPagesUnderBaseUrlWithTrailingSlash()
    {
        MakeRepositories(51);
        var profile = new Profile { Id = "tea", Provider = ProviderKind.Gitea, ApiBaseUrl = "http://tea.localhost/" };
        var result = await Client("secret").ListRepositoriesAsync(profile, "secret");

        Assert.True(result.IsSuccess, result.Failure?.Message);
        Assert.Equal(51, result.Value!.Count);
        Assert.Equal("owner/repo050", result.Value[50].FullName);
    }

    [Fact]
    public async Task WrongTokenOrGiteaWithoutBaseUrlGivesFailedResult()
    {
        MakeRepositories(1);
        var wrongToken = await Client("secret").ListRepositoriesAsync(new Profile { Provider = ProviderKind.GitHub }, "wrong");
        Assert.False(wrongToken.IsSuccess);

        var noBaseUrl = await Client("secret").ListRepositoriesAsync(new Profile { Provider = ProviderKind.Gitea }, "secret");
        Assert.Equal("Gitea profile must have ApiBaseUrl set.", noBaseUrl.Failure?.Message);
    }

    private ProviderApiClient Client(string token) => new(new HttpClient(new ProviderApiStandIn(_root, token)));

    private void MakeRepositories(int count)
    {
        for (var i = 0; i < count; i++)
            Directory.CreateDirectory(Path.Combine(_root, "owner", $"repo{i:D3}"));
    }
}
