/*
 * Runs the built setup program as a child dotnet process in a fresh temporary folder, feeding it
 * scripted answers on standard input and then checking its exit code and printed text. RunSetup
 * does the launching and NewFolder makes the folder, optionally with a package.json. The tests
 * cover a missing package.json, a full run, a failing npm step and a failed version check that
 * still ends in success.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

public class SetupTests
{
    // Starts the built aurasetup as a user does, from the given folder, with every answer on
    // standard input. npm link writes into the folder's own npm prefix, whose bin leads PATH.
    private static (int ExitCode, string Output) RunSetup(string folder, string answers, string? path = null)
    {
        var prefix = Path.Combine(folder, "npm");
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "aurasetup.dll"))
        {
            WorkingDirectory = folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        start.Environment["npm_config_prefix"] = prefix;
        // A given path replaces PATH entirely, so commands launched by setup are looked up only in
        // that folder and the inherited PATH is dropped.
        start.Environment["PATH"] = path ?? Path.Combine(prefix, "bin") + Path.PathSeparator + start.Environment["PATH"];

        using var process = Process.Start(start)!;
        // The last line answers "Press Enter to close setup."
        process.StandardInput.Write(answers + "\n\n");
        // Closing the input means setup reads end of input instead of waiting if it asks more
        // questions than the answers cover.
        process.StandardInput.Close();
        // Output is read to the end before WaitForExit so the child can't stall on a full output
        // pipe while the test waits for it to exit.
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output);
    }

    private static string NewFolder(string? packageJson = null)
    {
        var folder = Directory.CreateTempSubdirectory("aurasetup-").FullName;
        if (packageJson is not null) File.WriteAllText(Path.Combine(folder, "package.json"), packageJson);
        return folder;
    }

    [Fact]
    public void WithoutPackageJsonSetupAdvisesAndFails()
    {
        var (exitCode, output) = RunSetup(NewFolder(), "");

        Assert.Equal(1, exitCode);
        Assert.Contains("Could not find package.json beside aurasetup.exe.", output);
        Assert.Contains("Place the installer in the Aura project folder and run it again.", output);
    }

    [Fact]
    public void SetupInstallsLinksAndChecksTheStandIn()
    {
        var folder = NewFolder();
        foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "aura")))
        {
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        }

        // "maybe" should draw one retry prompt, while " y " shows that padded, lowercase answers
        // are accepted.
        var (exitCode, output) = RunSetup(folder, "maybe\n y \nY\ny");

        Assert.Equal(0, exitCode);
        // Splitting on the prompt and skipping the first piece leaves one piece per occurrence, so
        // Single means the prompt appeared exactly once.
        Assert.Single(output.Split("Please answer Y or N.").Skip(1));
        Assert.Contains("> npm install", output);
        Assert.Contains("> npm link", output);
        Assert.Contains("> aura --version\n0.1.0\n", output);
        Assert.Contains("Aura AI CLI setup complete.", output);
    }

    [Theory]
    [InlineData("Y", "npm install failed. Setup cannot continue.")]
    [InlineData("N\nY", "npm link failed. Try running this installer as Administrator.")]
    public void AFailingNpmStepStopsSetup(string answers, string message)
    {
        // The package.json is not valid JSON; in the second case install is declined, so the
        // failure comes from npm link.
        var (exitCode, output) = RunSetup(NewFolder("{ broken"), answers);

        Assert.Equal(1, exitCode);
        Assert.Contains(message, output);
        Assert.DoesNotContain("Aura AI CLI setup complete.", output);
    }

    [Fact]
    public void AFailedVersionCheckStillCompletesSetup()
    {
        var folder = NewFolder("{}");

        // Both npm steps are declined, and PATH holding only the folder makes the later command
        // fail.
        var (exitCode, output) = RunSetup(folder, "N\nN\nY", path: folder);

        Assert.Equal(0, exitCode);
        Assert.Contains("Dependency installation skipped.", output);
        Assert.Contains("Global CLI registration skipped.", output);
        Assert.Contains("Setup command failed:", output);
        Assert.Contains("Aura AI CLI setup complete.", output);
    }
}
