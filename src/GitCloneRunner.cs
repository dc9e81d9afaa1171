/*
 * Clones a repository with the git command-line tool and then registers any extra remotes on the
 * new working copy. CloneAsync derives the folder name, refuses an existing folder, runs git clone
 * in the parent directory and then runs git remote add inside the new folder for each requested
 * remote. Every git call goes through RunGitAsync, which reports only whether git exited with code
 * zero. Any thrown exception, cancellation included, comes back as an error result instead of
 * propagating.
 */
using System.Diagnostics;
using Velreza.Gitnautica.Provider.Application;
using Velreza.Gitnautica.Provider.Domain;
using Velreza.Result.Errors;

namespace Velreza.Gitnautica.Provider.Infrastructure;

using Velreza.Result;

/// <summary>Clone via git CLI. Clones to targetDirectory/repoName, then adds extra remotes.</summary>
public sealed class GitCloneRunner : IGitCloneRunner
{
    public async Task<Result<string>> CloneAsync(CloneSpec spec, CancellationToken cancellationToken = default)
    {
        try
        {
            // Keeps only the text after the last slash, so "owner/repo" gives "repo", "a/b/c"
            // gives "c", and a name without a slash is used whole.
            var repoName = spec.FullName.Contains('/') ? spec.FullName[(spec.FullName.LastIndexOf('/') + 1)..] : spec.FullName;
            var targetPath = Path.Combine(spec.TargetDirectory, repoName);
            // Checked before cloning so git never writes into a folder that is already there.
            if (Directory.Exists(targetPath))
                return Result.Error<string>(new SimpleError($"Directory already exists: {targetPath}"));
            // The parent must exist because it becomes git's working directory, and starting the
            // process fails otherwise.
            Directory.CreateDirectory(spec.TargetDirectory);
            var cloneOk = await RunGitAsync(spec.TargetDirectory, cancellationToken, "clone", spec.CloneUrl, repoName);
            if (!cloneOk)
                return Result.Error<string>(new SimpleError("git clone failed."));
            // An error here returns at once and leaves the clone on disk, so a retry stops at the
            // existing-directory check.
            foreach (var (name, url) in spec.RemoteNameToUrl)
            {
                // git clone already creates "origin", so adding it again would make git fail.
                if (string.Equals(name, "origin", StringComparison.OrdinalIgnoreCase))
                    continue;
                var addOk = await RunGitAsync(targetPath, cancellationToken, "remote", "add", name, url);
                if (!addOk)
                    return Result.Error<string>(new SimpleError($"git remote add {name} failed."));
            }
            return Result.Success(targetPath);
        }
        catch (Exception ex)
        {
            return Result.Error<string>(new ExceptionError(ex));
        }
    }

    private static async Task<bool> RunGitAsync(string workingDir, CancellationToken cancellationToken, params string[] args)
    {
        var psi = new ProcessStartInfo { FileName = "git", WorkingDirectory = workingDir, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false, CreateNoWindow = true };
        // ArgumentList passes each value as its own argument, so URLs and names need no quoting.
        foreach (var a in args) psi.ArgumentList.Add(a);
        using var process = new Process { StartInfo = psi };
        process.Start();
        // Output is redirected but never read; the exit code alone decides success.
        // Cancelling kills git and everything it started, then ends the wait.
        using var kill = cancellationToken.Register(() => process.Kill(entireProcessTree: true));
        await process.WaitForExitAsync(cancellationToken);
        return process.ExitCode == 0;
    }
}
