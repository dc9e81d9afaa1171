using Velreza.Gitnautica.Provider.Domain;
using Velreza.Gitnautica.Provider.Infrastructure;
using Xunit;

namespace Velreza.Gitnautica.Provider.Tests;

/// <summary>ProfileFileStore on a file in a temp folder.</summary>
public sealed class ProfileFileStoreTests
{
    private readonly string _filePath = Path.Combine(Directory.CreateTempSubdirectory().FullName, "profiles.json");

    [Fact]
    public async Task SavesReadsAndRemovesProfilesWithTokens()
    {
        var store = new ProfileFileStore(_filePath);
        Assert.True((await store.SaveProfileAsync(new Profile { Id = "hub", DisplayName = "Hub", Provider = ProviderKind.GitHub }, "hub-token")).IsSuccess);
        Assert.True((await store.SaveProfileAsync(new Profile { Id = "tea", DisplayName = "Tea", Provider = ProviderKind.Gitea, ApiBaseUrl = "http://tea.localhost/" }, "tea-token")).IsSuccess);

        var profiles = (await store.GetProfilesAsync()).Value!;
        Assert.Equal(["hub", "tea"], profiles.Select(p => p.Id));
        Assert.Equal([ProviderKind.GitHub, ProviderKind.Gitea], profiles.Select(p => p.Provider));
        Assert.Equal([null, "http://tea.localhost/"], profiles.Select(p => p.ApiBaseUrl));
        Assert.Equal("hub-token", (await store.GetTokenAsync("hub")).Value);
        Assert.Equal("tea-token", (await store.GetTokenAsync("tea")).Value);

        Assert.True((await store.RemoveProfileAsync("tea")).IsSuccess);
        Assert.Equal(["hub"], (await store.GetProfilesAsync()).Value!.Select(p => p.Id));
        Assert.Null((await store.GetTokenAsync("tea")).Value);
    }

    [Fact]
    public async Task SavingUnderOtherCasingWithNullTokenReplacesInPlaceAndKeepsToken()
    {
        var store = new ProfileFileStore(_filePath);
        await store.SaveProfileAsync(new Profile { Id = "work", DisplayName = "Old" }, "secret");
        await store.SaveProfileAsync(new Profile { Id = "other" }, null);
        await store.SaveProfileAsync(new Profile { Id = "WORK", DisplayName = "New" }, null);

        var profiles = (await store.GetProfilesAsync()).Value!;
        Assert.Equal(["WORK", "other"], profiles.Select(p => p.Id));
        Assert.Equal("New", profiles[0].DisplayName);
        Assert.Equal("secret", (await store.GetTokenAsync("work")).Value);
    }

    [Fact]
    public async Task MissingFileGivesNoProfilesAndNullToken()
    {
        var store = new ProfileFileStore(_filePath);
        Assert.Empty((await store.GetProfilesAsync()).Value!);
        var token = await store.GetTokenAsync("hub");
        Assert.True(token.IsSuccess);
        Assert.Null(token.Value);
    }

    [Fact]
    public async Task FileThatIsNotJsonGivesFailedResult()
    {
        await File.WriteAllTextAsync(_filePath, "not json");
        var profiles = await new ProfileFileStore(_filePath).GetProfilesAsync();
        Assert.False(profiles.IsSuccess);
        Assert.NotNull(profiles.Failure);
    }
}
