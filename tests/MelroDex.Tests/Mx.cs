using System.Diagnostics;

namespace Zenranix.MelroDex.Tests;

/// <summary>Starts the built mx (dotnet mx.dll) the way users do.</summary>
public static class Mx
{
    public static (int ExitCode, string Out, string Err) Run(string workingDir, params string[] args) =>
        RunWith(workingDir, null, null, args);

    /// <summary>Runs mx with one environment variable set.</summary>
    public static (int ExitCode, string Out, string Err) RunWith(string workingDir, string variable, string value, params string[] args)
    {
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            WorkingDirectory = workingDir,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        if (variable != null)
            start.Environment[variable] = value;
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "mx.dll"));
        foreach (var arg in args)
            start.ArgumentList.Add(arg);
        using var process = Process.Start(start)!;
        var err = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output, err.Result);
    }
}
