/*
 * Console setup wizard that finds a folder holding package.json, then asks Y/N before running npm
 * install, npm link and an aura --version check in that folder. Main exits with code 1 when no
 * folder is found or when install or link fails. The version check's outcome is ignored. Each
 * command goes through ResolveCommand, which on Windows prefers node.exe running npm's CLI script
 * from Program Files and otherwise uses the .cmd shim. Every exit path waits for Enter via Pause.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

internal sealed class Program
{
    static int Main(string[] args)
    {
        Console.Title = "Aura AI Setup";
        Console.WriteLine("Aura AI CLI Setup");
        Console.WriteLine("================");
        Console.WriteLine();

        // The executable's own directory is checked before the current directory.
        var projectDir = FindProjectDir();
        if (projectDir is null)
        {
            Console.WriteLine("Could not find package.json beside aurasetup.exe.");
            Console.WriteLine("Place the installer in the Aura project folder and run it again.");
            Pause();
            return 1;
        }

        Console.WriteLine($"Project: {projectDir}");
        Console.WriteLine();

        if (Confirm("Install or refresh npm dependencies?"))
        {
            if (!Run("npm", "install", projectDir))
            {
                Console.WriteLine("npm install failed. Setup cannot continue.");
                Pause();
                return 1;
            }
        }
        else
        {
            Console.WriteLine("Dependency installation skipped.");
        }

        if (Confirm("Register the aura command globally with npm link?"))
        {
            if (!Run("npm", "link", projectDir))
            {
                Console.WriteLine("npm link failed. Try running this installer as Administrator.");
                Pause();
                return 1;
            }
        }
        else
        {
            Console.WriteLine("Global CLI registration skipped.");
        }

        if (Confirm("Launch a quick Aura CLI version check now?"))
        {
            // The returned success flag is discarded, so a failing version check still ends with
            // exit code 0.
            Run("aura", "--version", projectDir);
        }

        Console.WriteLine();
        Console.WriteLine("Aura AI CLI setup complete.");
        Console.WriteLine("Open a new terminal and run: aura --help");
        Pause();
        return 0;
    }

    internal static string? FindProjectDir()
    {
        // Paths are normalized and deduplicated case-insensitively, so the same folder reached
        // both ways is probed once; null results when neither folder holds package.json.
        return new[]
            {
                AppContext.BaseDirectory,
                Directory.GetCurrentDirectory()
            }
            .Select(Path.GetFullPath)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault(directory => File.Exists(Path.Combine(directory, "package.json")));
    }

    internal static bool Confirm(string question)
    {
        // Input is trimmed and case-insensitive. Any answer other than Y or N asks again; the end
        // of input counts as N.
        while (true)
        {
            Console.Write($"{question} (Y/N): ");
            var answer = Console.ReadLine()?.Trim();
            if (answer is null) return false;
            if (string.Equals(answer, "Y", StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(answer, "N", StringComparison.OrdinalIgnoreCase)) return false;
            Console.WriteLine("Please answer Y or N.");
        }
    }

    internal static bool Run(string fileName, string arguments, string workingDirectory)
    {
        // The echo below shows the requested command, not the resolved executable and arguments.
        var (runnerFileName, runnerArguments) = ResolveCommand(fileName, arguments);
        Console.WriteLine();
        Console.WriteLine($"> {fileName} {arguments}");

        using var process = new Process();
        // Nothing is redirected, so the child's output and prompts appear directly in this console
        // window.
        process.StartInfo = new ProcessStartInfo
        {
            FileName = runnerFileName,
            Arguments = runnerArguments,
            WorkingDirectory = workingDirectory,
            UseShellExecute = false,
            RedirectStandardOutput = false,
            RedirectStandardError = false,
            CreateNoWindow = false
        };

        try
        {
            process.Start();
            process.WaitForExit();
            // Only exit code 0 counts as success; a start failure, such as an executable that
            // cannot be found, lands in the catch and also yields false.
            return process.ExitCode == 0;
        }
        catch (Exception exception)
        {
            Console.WriteLine($"Setup command failed: {exception.Message}");
            return false;
        }
    }

    internal static (string FileName, string Arguments) ResolveCommand(string fileName, string arguments)
    {
        // Off Windows the command runs exactly as given, relying on PATH lookup.
        if (!OperatingSystem.IsWindows()) return (fileName, arguments);

        if (fileName is "npm" or "npx")
        {
            var nodeDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "nodejs");
            var node = Path.Combine(nodeDir, "node.exe");
            var cliName = fileName == "npm" ? "npm-cli.js" : "npx-cli.js";
            var cli = Path.Combine(nodeDir, "node_modules", "npm", "bin", cliName);
            // For example, npm with "install" becomes node.exe with the quoted full path of
            // npm-cli.js followed by install; the quotes keep a path with spaces as one argument.
            if (File.Exists(node) && File.Exists(cli))
            {
                return (node, $"\"{cli}\" {arguments}");
            }
        }

        if (fileName == "aura")
        {
            return ("aura.cmd", arguments);
        }

        // Without shell execution the batch shim must be named explicitly, so npm becomes npm.cmd
        // when the Program Files Node install is absent.
        return ($"{fileName}.cmd", arguments);
    }

    private static void Pause()
    {
        Console.WriteLine();
        Console.WriteLine("Press Enter to close setup.");
        // Holds the console open until Enter is pressed or input ends.
        Console.ReadLine();
    }
}
