/*
 * Lists every repository the token's account can see on GitHub or on a Gitea server.
 * ListRepositoriesAsync picks the branch by provider kind: GitHub uses the fixed public API host,
 * while Gitea needs the profile's base URL. Both branches request numbered pages, append each
 * entry as a RepositoryInfo tagged with the profile id, and stop on an empty or short page. A
 * non-success status or any other exception aborts the whole listing as an error result, and pages
 * already read are discarded.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using Velreza.Gitnautica.Provider.Application;
using Velreza.Gitnautica.Provider.Domain;
using Velreza.Result.Errors;

namespace Velreza.Gitnautica.Provider.Infrastructure;

using Velreza.Result;

/// <summary>Calls GitHub REST API (GET /user/repos) or Gitea API (GET /api/v1/user/repos). Requires PAT.</summary>
public sealed class ProviderApiClient : IProviderApiClient
{
    private readonly HttpClient _httpClient;
    /// <summary>
    /// The snake_case policy maps FullName and CloneUrl to the APIs' "full_name" and "clone_url"
    /// keys.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true, PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };

    /// <summary>
    /// When no client is supplied a new HttpClient is created; this class never disposes either
    /// one.
    /// </summary>
    public ProviderApiClient(HttpClient? httpClient = null)
    {
        _httpClient = httpClient ?? new HttpClient();
    }

    public async Task<Result<IReadOnlyList<RepositoryInfo>>> ListRepositoriesAsync(Profile profile, string token, CancellationToken cancellationToken = default)
    {
        try
        {
            // Any provider kind other than GitHub goes to the Gitea path.
            if (profile.Provider == ProviderKind.GitHub)
                return await ListGitHubReposAsync(profile, token, cancellationToken);
            return await ListGiteaReposAsync(profile, token, cancellationToken);
        }
        catch (Exception ex)
        {
            return Result.Error<IReadOnlyList<RepositoryInfo>>(new ExceptionError(ex));
        }
    }

    private async Task<Result<IReadOnlyList<RepositoryInfo>>> ListGitHubReposAsync(Profile profile, string token, CancellationToken cancellationToken = default)
    {
        var list = new List<RepositoryInfo>();
        var page = 1;
        // With 230 repositories, pages return 100, 100 and 30, and the short third page ends the
        // loop after three requests. With exactly 200, a third request returns an empty page and
        // ends it.
        const int perPage = 100;
        while (true)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, $"https://api.github.com/user/repos?per_page={perPage}&page={page}");
            // GitHub takes the token with the Bearer scheme, while the Gitea branch uses the
            // "token" scheme.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // GitHub's REST API rejects requests that carry no User-Agent header.
            request.Headers.TryAddWithoutValidation("User-Agent", "Gitnautica");
            var response = await _httpClient.SendAsync(request, cancellationToken);
            // Throws on non-success status, and the catch in ListRepositoriesAsync turns that into
            // an ExceptionError.
            response.EnsureSuccessStatusCode();
            var json = await response.Content.ReadAsStringAsync(cancellationToken);
            var repos = JsonSerializer.Deserialize<List<GitHubRepoDto>>(json, JsonOptions);
            if (repos == null || repos.Count == 0)
                break;
            foreach (var r in repos)
                list.Add(new RepositoryInfo { FullName = r.FullName ?? "", CloneUrl = r.CloneUrl ?? "", IsPrivate = r.Private, ProfileId = profile.Id });
            if (repos.Count < perPage)
                break;
            page++;
        }
        return Result.Success<IReadOnlyList<RepositoryInfo>>(list);
    }

    private async Task<Result<IReadOnlyList<RepositoryInfo>>> ListGiteaReposAsync(Profile profile, string token, CancellationToken cancellationToken = default)
    {
        var baseUrl = profile.ApiBaseUrl?.TrimEnd('/') ?? "";
        if (string.IsNullOrEmpty(baseUrl))
            return Result.Error<IReadOnlyList<RepositoryInfo>>(new SimpleError("Gitea profile must have ApiBaseUrl set."));
        var list = new List<RepositoryInfo>();
        var page = 1;
        const int limit = 50;
        while (true)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, $"{baseUrl}/api/v1/user/repos?page={page}&limit={limit}");
            request.Headers.Authorization = new AuthenticationHeaderValue("token", token);
            var response = await _httpClient.SendAsync(request, cancellationToken);
            response.EnsureSuccessStatusCode();
            var json = await response.Content.ReadAsStringAsync(cancellationToken);
            var repos = JsonSerializer.Deserialize<List<GiteaRepoDto>>(json, JsonOptions);
            if (repos == null || repos.Count == 0)
                break;
            foreach (var r in repos)
                list.Add(new RepositoryInfo { FullName = r.FullName ?? "", CloneUrl = r.CloneUrl ?? "", IsPrivate = r.Private, ProfileId = profile.Id });
            if (repos.Count < limit)
                break;
            page++;
        }
        return Result.Success<IReadOnlyList<RepositoryInfo>>(list);
    }

    /// <summary>
    /// Only these three fields are read, and other JSON properties in each repository object are
    /// ignored.
    /// </summary>
    private sealed class GitHubRepoDto
    {
        public string? FullName { get; set; }
        public string? CloneUrl { get; set; }
        public bool Private { get; set; }
    }

    private sealed class GiteaRepoDto
    {
        public string? FullName { get; set; }
        public string? CloneUrl { get; set; }
        public bool Private { get; set; }
    }
}
