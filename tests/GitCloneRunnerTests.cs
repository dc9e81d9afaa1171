using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Velreza.Gitnautica.Provider.Domain;
using Velreza.Gitnautica.Provider.Infrastructure;
using Xunit;

namespace Velreza.Gitnautica.Provider.Tests;

/// <summary>GitCloneRunner on a repository that the test makes with git in a temp folder.</summary>
public sealed class GitCloneRunnerTests
{
    private readonly string _root = Directory.CreateTempSubdirectory().FullName;

    [Fact]
    public async Task ClonesIntoRepositoryNameWithExtraRemotes()
    {
        var source = MakeRepository();
        var target = Path.Combine(_root, "clones");
        var result = await new GitCloneRunner().CloneAsync(new CloneSpec
        {
            FullName = "owner/name",
            CloneUrl = source,
            TargetDirectory = target,
            RemoteNameToUrl = new Dictionary<string, string> { ["origin"] = source, ["mirror"] = source }
        });

        Assert.True(result.IsSuccess, result.Failure?.Message);
        Assert.Equal(Path.Combine(target, "name"), result.Value);
        Assert.Equal("mirror\norigin\n", Git(result.Value!, "remote"));
    }

    [Fact]
    public async Task ExistingTargetOrMissingSourceGivesFailedResult()
    {
        var source = MakeRepository();
        var existing = Directory.CreateDirectory(Path.Combine(_root, "clones", "name")).FullName;
        var runner = new GitCloneRunner();

        var exists = await runner.CloneAsync(new CloneSpec { FullName = "owner/name", CloneUrl = source, TargetDirectory = Path.Combine(_root, "clones") });
        Assert.Equal($"Directory already exists: {existing}", exists.Failure?.Message);

        var missing = await runner.CloneAsync(new CloneSpec { FullName = "owner/other", CloneUrl = Path.Combine(_root, "missing"), TargetDirectory = Path.Combine(_root, "clones") });
        Assert.Equal("git clone failed.", missing.Failure?.Message);
    }

    [Fact]
    public async Task CancellingStalledCloneEndsItAndKillsGit()
    {
        // A server that takes the connection and never answers, so git clone waits until killed.
        var server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        using var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(1));
        var clone = new GitCloneRunner().CloneAsync(new CloneSpec { FullName = "owner/name", CloneUrl = $"http://{server.LocalEndpoint}/owner/name.git", TargetDirectory = _root }, cancel.Token);

        Assert.Same(clone, await Task.WhenAny(clone, Task.Delay(TimeSpan.FromSeconds(10))));
        Assert.False((await clone).IsSuccess);
        using var client = await server.AcceptTcpClientAsync();
        using var closed = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        await client.GetStream().CopyToAsync(Stream.Null, closed.Token);
        server.Stop();
    }

    private string MakeRepository()
    {
        var path = Path.Combine(_root, "source");
        Git(_root, "init", "-q", path);
        Git(path, "-c", "user.name=Test", "-c", "user.email=test@localhost", "commit", "-q", "--allow-empty", "-m", "First");
        return path;
    }

    private static string Git(string workingDir, params string[] args)
    {
        var psi = new ProcessStartInfo("git", args) { WorkingDirectory = workingDir, RedirectStandardOutput = true };
        using var process = Process.Start(psi)!;
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        return output;
    }
}
