/*
 * Starts DesktopAssistant.exe from this assembly's folder when a ping over the pipe gets no pong,
 * and sends pulse requests whose answer is ignored.
 */
using System.Diagnostics;
using System.IO;
using DesktopAssistant.ShellContract;

namespace DesktopAssistant.ShellExt
{
    internal static class FenceHost
    {
        public static void EnsureStarted()
        {
            string exe = Path.Combine(Path.GetDirectoryName(typeof(FenceHost).Assembly.Location), "DesktopAssistant.exe");
            if (!ShellExtIpcClient.IsHostOnline() && File.Exists(exe))
                Process.Start(exe);
        }

        // The main program redraws its fences.
        public static void Pulse() => ShellExtIpcClient.Request("pulse", 300, answer => answer);
    }
}
