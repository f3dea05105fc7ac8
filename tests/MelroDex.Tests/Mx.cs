using System.Diagnostics;

namespace Zenranix.MelroDex.Tests;

/// <summary>Starts the built mx (dotnet mx.dll) the way users do.</summary>
public static class Mx
{
    /// <summary>
    /// Falls back to "dotnet" on PATH when DOTNET_HOST_PATH is not set.
    /// </summary>
    private static readonly string Host = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet";
    /// <summary>
    /// mx.dll is expected next to the test assembly.
    /// </summary>
    private static readonly string Dll = Path.Combine(AppContext.BaseDirectory, "mx.dll");

    /// <summary>The command line that starts mx, for a shell (as git starts a merge driver).</summary>
    public static string Command => $"\"{Host}\" \"{Dll}\"";

    /// <summary>
    /// A null variable leaves the child's environment unchanged.
    /// </summary>
    public static (int ExitCode, string Out, string Err) Run(string workingDir, params string[] args) =>
        RunWith(workingDir, null, null, args);

    /// <summary>Runs mx with one environment variable set.</summary>
    public static (int ExitCode, string Out, string Err) RunWith(string workingDir, string variable, string value, params string[] args)
    {
        var start = new ProcessStartInfo(Host) { WorkingDirectory = workingDir };
        if (variable != null)
            start.Environment[variable] = value;
        // The host runs mx.dll, which receives the remaining arguments.
        return Start(start, args.Prepend(Dll));
    }

    /// <summary>Runs the program with the arguments and waits for it to end.</summary>
    public static (int ExitCode, string Out, string Err) Start(ProcessStartInfo start, IEnumerable<string> args)
    {
        start.RedirectStandardOutput = start.RedirectStandardError = true;
        // ArgumentList passes each argument unchanged, so paths with spaces need no quoting.
        foreach (var arg in args)
            start.ArgumentList.Add(arg);
        using var process = Process.Start(start)!;
        // Standard error is drained concurrently. Reading both pipes one after the other could
        // block once the child fills the unread pipe.
        var err = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        // Waits only after standard output has reached its end, so no output is lost.
        process.WaitForExit();
        return (process.ExitCode, output, err.Result);
    }

    /// <summary>An exit code as the caller sees it: above 255 only its low 8 bits outside Windows.</summary>
    public static int Code(int code) => OperatingSystem.IsWindows() ? code : code & 255;
}
