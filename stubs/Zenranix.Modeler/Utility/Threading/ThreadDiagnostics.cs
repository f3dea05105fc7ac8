// Stand-in for Zenranix Studio Pro's modeler: thread diagnostics of a running process (Zenranix.Modeler.Utility.Threading),
// read with ClrMD. The runtime's version reads 0.0 on these machines, so the DAC is taken from beside the runtime
// (libmscordaccore.so next to libcoreclr.so) with ignoreMismatch.
using System.Text;
using Microsoft.Diagnostics.Runtime;

namespace Zenranix.Modeler.Utility.Threading
{
    public static class ThreadDiagnostics
    {
        /// <summary>A report of every managed thread's stack of the .NET process.</summary>
        public static string GetStackTraces(int processId, bool suspend)
        {
            using var target = DataTarget.AttachToProcess(processId, suspend);
            var clr = target.ClrVersions.FirstOrDefault()
                      ?? throw new InvalidOperationException($"Process {processId} runs no .NET runtime.");
            var dacName = OperatingSystem.IsWindows() ? "mscordaccore.dll" : OperatingSystem.IsMacOS() ? "libmscordaccore.dylib" : "libmscordaccore.so";
            var dac = Path.Combine(Path.GetDirectoryName(clr.ModuleInfo.FileName) ?? "", dacName);
            using var runtime = File.Exists(dac) ? clr.CreateRuntime(dac, ignoreMismatch: true) : clr.CreateRuntime();
            var report = new StringBuilder($"Process {processId}, .NET runtime {clr.ModuleInfo.FileName}").AppendLine();
            foreach (var thread in runtime.Threads.Where(t => t.IsAlive))
            {
                report.AppendLine().AppendLine($"Thread {thread.ManagedThreadId} (OS thread {thread.OSThreadId}){(thread.IsFinalizer ? " finalizer" : "")}:");
                foreach (var frame in thread.EnumerateStackTrace())
                {
                    report.AppendLine("    " + (frame.Method?.Signature ?? $"[{frame.FrameName ?? frame.Kind.ToString()}]"));
                }
            }
            return report.ToString().TrimEnd();
        }
    }
}
