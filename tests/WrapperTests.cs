/*
 * Each test copies the built wrapper into a fresh temp folder set up like a Unity build, with an
 * appname.txt, a shell-script Game.exe and an underscored resources file. It then runs the wrapper
 * through dotnet with Squirrel-style arguments and checks the resources file name, the Start Menu
 * shortcut file and the wrapper's log. Dispose deletes the folder after each test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

// Runs the built wrapper as Squirrel's installer does, from a temp folder laid out like a Unity build.
public class WrapperTests : IDisposable
{
    readonly string dir = Directory.CreateTempSubdirectory().FullName;
    string Game => Path.Combine(dir, "Game.exe");
    /// <summary>
    /// Same layout the Squirrel UpdateManager writes: the local application data folder, "Start
    /// Menu", then the exe name without its extension plus ".lnk".
    /// </summary>
    string Shortcut => Path.Combine(dir, "data", "Start Menu", "Game.lnk");
    string Resources(string name) => Path.Combine(dir, "Game_Data", "Resources", name);
    string Log => File.ReadAllText(Path.Combine(dir, "SquirrelWrapper.log"));

    public WrapperTests()
    {
        foreach (var file in new[] { "SquirrelWrapper.dll", "SquirrelWrapper.runtimeconfig.json" })
            File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(dir, file));
        File.WriteAllText(Path.Combine(dir, "appname.txt"), "Game\n");
        // The script touches "Game.exe.started" beside itself, which gives the first-run test a
        // visible sign that the game was launched.
        File.WriteAllText(Game, "#!/bin/sh\ntouch \"$0.started\"\n");
        File.SetUnixFileMode(Game, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        Directory.CreateDirectory(Resources(""));
        File.WriteAllText(Resources("unity_default_resources"), "");
    }

    public void Dispose() => Directory.Delete(dir, true);

    int Run(params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir };
        start.ArgumentList.Add(Path.Combine(dir, "SquirrelWrapper.dll"));
        foreach (var arg in args)
            start.ArgumentList.Add(arg);
        // On Unix, .NET takes LocalApplicationData from XDG_DATA_HOME, so this keeps the shortcut
        // inside the temp folder.
        start.Environment["XDG_DATA_HOME"] = Path.Combine(dir, "data");
        using var process = Process.Start(start);
        process.WaitForExit();
        return process.ExitCode;
    }

    void MakeShortcut(string content)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Shortcut));
        File.WriteAllText(Shortcut, content);
    }

    [Fact]
    public void NoEventOnlyRenames()
    {
        Assert.Equal(0, Run());
        Assert.True(File.Exists(Resources("unity default resources")));
        Assert.False(File.Exists(Resources("unity_default_resources")));
        Assert.False(File.Exists(Shortcut));
        Assert.Contains("no Squirrel event matched", Log);
    }

    [Fact]
    public void InstallRenamesAndMakesShortcutThenExits()
    {
        Assert.Equal(0, Run("--squirrel-install", "1.0.0"));
        Assert.True(File.Exists(Resources("unity default resources")));
        Assert.Equal(Game, File.ReadAllText(Shortcut));
        Assert.DoesNotContain("no Squirrel event matched", Log);
    }

    [Fact]
    public void UpdatedRewritesOnlyAnExistingShortcut()
    {
        // The "old" content proves the update rewrites the file with the exe path; the second run,
        // with no shortcut present, shows that updateOnly creates nothing.
        MakeShortcut("old");
        Assert.Equal(0, Run("--squirrel-updated", "1.0.1"));
        Assert.Equal(Game, File.ReadAllText(Shortcut));
        File.Delete(Shortcut);
        Assert.Equal(0, Run("--squirrel-updated", "1.0.2"));
        Assert.False(File.Exists(Shortcut));
    }

    [Fact]
    public void UninstallRemovesShortcutAndLeavesResources()
    {
        MakeShortcut(Game);
        Assert.Equal(0, Run("--squirrel-uninstall", "1.0.0"));
        Assert.False(File.Exists(Shortcut));
        Assert.True(File.Exists(Resources("unity_default_resources")));
    }

    [Fact]
    public void FirstRunMakesShortcutAndStartsGame()
    {
        Assert.Equal(0, Run("--squirrel-firstrun"));
        Assert.True(File.Exists(Shortcut));
        // The game starts in its own process and may finish after the wrapper exits, so this polls
        // for its marker for up to ten seconds.
        Assert.True(SpinWait.SpinUntil(() => File.Exists(Game + ".started"), 10000));
    }

    [Fact]
    public void MissingAppNameDoesNothing()
    {
        File.Delete(Path.Combine(dir, "appname.txt"));
        // The exit code is not checked here; only the untouched file, the absent shortcut and the
        // logged error are.
        Run("--squirrel-install", "1.0.0");
        Assert.True(File.Exists(Resources("unity_default_resources")));
        Assert.False(File.Exists(Shortcut));
        Assert.Contains("ERROR reading appname.txt", Log);
    }
}
