/*
 * Persists provider profiles and their access tokens as one JSON document with a "profiles" array
 * and a "tokens" array, linked by profile id. Every call reopens and parses the whole file, and
 * the two write methods rewrite the whole file after changing it in memory. A missing file behaves
 * as an empty store: reads return an empty list or no token, and removal succeeds. Ids are
 * compared case-insensitively throughout, so "Work" and "work" refer to the same entry.
 */
using System.Text.Json;
using Velreza.Gitnautica.Provider.Application;
using Velreza.Gitnautica.Provider.Domain;
using Velreza.Result.Errors;

namespace Velreza.Gitnautica.Provider.Infrastructure;

using Velreza.Result;

/// <summary>Stores profiles and tokens in a JSON file. Tokens are stored in plain text.</summary>
public sealed class ProfileFileStore : IProfileStore
{
    private readonly string _filePath;
    /// <summary>
    /// Names are written in camelCase, and because case-insensitive matching is not enabled, reads
    /// match only those camelCase keys, such as "displayName".
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, WriteIndented = false };

    public ProfileFileStore(string filePath)
    {
        _filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
    }

    public async Task<Result<IReadOnlyList<Profile>>> GetProfilesAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            if (!File.Exists(_filePath))
                return Result.Success<IReadOnlyList<Profile>>(new List<Profile>());
            await using var stream = File.OpenRead(_filePath);
            var dto = await JsonSerializer.DeserializeAsync<StoreDto>(stream, JsonOptions, cancellationToken);
            // A file containing JSON null, or one without a profiles array, yields an empty list.
            var list = dto?.Profiles ?? [];
            // Only the exact string "Gitea" maps to Gitea; null, "gitea" or any other value
            // becomes GitHub, and a null id or display name becomes an empty string.
            var profiles = list.Select(p => new Profile
            {
                Id = p.Id ?? "",
                DisplayName = p.DisplayName ?? "",
                Provider = p.Provider == "Gitea" ? ProviderKind.Gitea : ProviderKind.GitHub,
                ApiBaseUrl = p.ApiBaseUrl
            }).ToList();
            return Result.Success<IReadOnlyList<Profile>>(profiles);
        }
        catch (Exception ex)
        {
            return Result.Error<IReadOnlyList<Profile>>(new ExceptionError(ex));
        }
    }

    public async Task<Result<string?>> GetTokenAsync(string profileId, CancellationToken cancellationToken = default)
    {
        try
        {
            if (!File.Exists(_filePath))
                return Result.Success<string?>(null);
            await using var stream = File.OpenRead(_filePath);
            var dto = await JsonSerializer.DeserializeAsync<StoreDto>(stream, JsonOptions, cancellationToken);
            // A missing tokens array or an unknown id gives a successful null. If duplicate ids
            // exist, the first entry wins.
            var token = dto?.Tokens?.FirstOrDefault(t => string.Equals(t.Id, profileId, StringComparison.OrdinalIgnoreCase))?.Token;
            return Result.Success(token);
        }
        catch (Exception ex)
        {
            return Result.Error<string?>(new ExceptionError(ex));
        }
    }

    /// <summary>
    /// Adds or replaces the profile by id. A null token leaves any stored token untouched, while
    /// any other value, even an empty string, replaces it.
    /// </summary>
    public async Task<Result> SaveProfileAsync(Profile profile, string? token, CancellationToken cancellationToken = default)
    {
        try
        {
            // GetDirectoryName gives an empty string for a bare file name, in which case no folder
            // is created.
            var dir = Path.GetDirectoryName(_filePath);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            StoreDto dto;
            if (File.Exists(_filePath))
            {
                // The read stream is scoped to this block, so it is closed before File.Create
                // below truncates the same file.
                await using var stream = File.OpenRead(_filePath);
                dto = await JsonSerializer.DeserializeAsync<StoreDto>(stream, JsonOptions, cancellationToken) ?? new StoreDto();
            }
            else
                dto = new StoreDto { Profiles = [], Tokens = [] };
            dto.Profiles ??= [];
            dto.Tokens ??= [];
            // A match keeps its position in the array, but its stored id takes the casing of the
            // incoming profile.
            var index = dto.Profiles.FindIndex(p => string.Equals(p.Id, profile.Id, StringComparison.OrdinalIgnoreCase));
            var profileDto = new ProfileDto
            {
                Id = profile.Id,
                DisplayName = profile.DisplayName,
                Provider = profile.Provider == ProviderKind.Gitea ? "Gitea" : "GitHub",
                ApiBaseUrl = profile.ApiBaseUrl
            };
            if (index >= 0)
                dto.Profiles[index] = profileDto;
            else
                dto.Profiles.Add(profileDto);
            if (token != null)
            {
                var tokenIndex = dto.Tokens.FindIndex(t => string.Equals(t.Id, profile.Id, StringComparison.OrdinalIgnoreCase));
                var tokenDto = new TokenDto { Id = profile.Id, Token = token };
                if (tokenIndex >= 0)
                    dto.Tokens[tokenIndex] = tokenDto;
                else
                    dto.Tokens.Add(tokenDto);
            }
            // File.Create truncates the existing file, and the serializer then writes the whole
            // document again.
            await using (var stream = File.Create(_filePath))
                await JsonSerializer.SerializeAsync(stream, dto, JsonOptions, cancellationToken);
            return Result.Success();
        }
        catch (Exception ex)
        {
            return Result.Error(new ExceptionError(ex));
        }
    }

    /// <summary>
    /// Removes every profile and token entry whose id matches, duplicates included. An id that is
    /// not found still rewrites the file unchanged.
    /// </summary>
    public async Task<Result> RemoveProfileAsync(string profileId, CancellationToken cancellationToken = default)
    {
        try
        {
            if (!File.Exists(_filePath))
                return Result.Success();
            StoreDto dto;
            // The stream is closed before the file is reopened for writing below.
            await using (var stream = File.OpenRead(_filePath))
                dto = await JsonSerializer.DeserializeAsync<StoreDto>(stream, JsonOptions, cancellationToken) ?? new StoreDto();
            dto.Profiles ??= [];
            dto.Tokens ??= [];
            dto.Profiles.RemoveAll(p => string.Equals(p.Id, profileId, StringComparison.OrdinalIgnoreCase));
            dto.Tokens.RemoveAll(t => string.Equals(t.Id, profileId, StringComparison.OrdinalIgnoreCase));
            await using (var outStream = File.Create(_filePath))
                await JsonSerializer.SerializeAsync(outStream, dto, JsonOptions, cancellationToken);
            return Result.Success();
        }
        catch (Exception ex)
        {
            return Result.Error(new ExceptionError(ex));
        }
    }

    /// <summary>
    /// All members are nullable so a file with missing arrays or fields still deserializes; the
    /// methods above substitute defaults.
    /// </summary>
    private sealed class StoreDto
    {
        public List<ProfileDto>? Profiles { get; set; }
        public List<TokenDto>? Tokens { get; set; }
    }

    private sealed class ProfileDto
    {
        public string? Id { get; set; }
        public string? DisplayName { get; set; }
        public string? Provider { get; set; }
        public string? ApiBaseUrl { get; set; }
    }

    private sealed class TokenDto
    {
        public string? Id { get; set; }
        public string? Token { get; set; }
    }
}
