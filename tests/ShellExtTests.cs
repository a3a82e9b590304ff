/*
 * Tests for the desktop shell extension: the context menu's item count and help text, the copy
 * hook's answers, and the client's pipe calls to a host that `Program.ServeOne` runs on a
 * background task. The layout test also checks that hidden icons are only removed from the desktop
 * list view while that host is answering.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using DesktopAssistant;
using DesktopAssistant.ShellContract;
using DesktopAssistant.ShellExt;
using Xunit;

// One class: tests that share the pipe and the desktop must not run in parallel.
public class ShellExtTests
{
    /// <summary>
    /// The task finishes only after `ServeOne` has returned twice, so awaiting it depends on the
    /// client side making the matching calls.
    /// </summary>
    static Task Serve(params string[] fences) => Task.Run(() => { Program.ServeOne(fences); Program.ServeOne(fences); });

    [Fact]
    public void MenuAndHelp()
    {
        var ext = new DesktopContextMenuExt();
        // Normal flags add two items; `CMF_DEFAULTONLY` adds none.
        Assert.Equal(2, ext.QueryContextMenu(IntPtr.Zero, 0, 100, 200, 0));
        Assert.Equal(0, ext.QueryContextMenu(IntPtr.Zero, 0, 100, 200, NativeMethods.CMF_DEFAULTONLY));
        var help = new StringBuilder("as it was");
        // Command 2 writes nothing, so the buffer keeps its old text.
        ext.GetCommandString(2, 1, 0, help, 64);
        Assert.Equal("as it was", help.ToString());
        // A size of 10 leaves 9 characters plus the terminator.
        ext.GetCommandString(0, 1, 0, help, 10);
        Assert.Equal("Apply Des", help.ToString());
    }

    [Fact]
    public void CopyHookRefusesOnlyTheItemsOwnFolder()
    {
        string file = Path.GetTempFileName(), folder = Path.GetDirectoryName(file);
        var hook = new DesktopCopyHook();
        Func<uint, string, string, uint> call = (func, src, dest) => hook.CopyCallback(IntPtr.Zero, func, 0, src, 0, dest, 0);
        // Only a move into the file's own folder is refused; a move elsewhere, a delete or an
        // empty source passes.
        Assert.Equal(NativeMethods.IDNO, call(1 /* move */, file, folder));
        Assert.Equal(NativeMethods.IDYES, call(1, file, "/"));
        Assert.Equal(NativeMethods.IDYES, call(3 /* delete */, file, folder));
        Assert.Equal(NativeMethods.IDYES, call(1, "", folder));
    }

    [Fact]
    public async Task PingAndLayout()
    {
        // With no host running, the ping fails and records an error.
        Assert.False(ShellExtIpcClient.IsHostOnline());
        Assert.NotEqual("", ShellExtIpcClient.LastError);
        Task host = Serve("Work", "Games");
        Assert.Equal(new[] { "Work", "Games" }, ShellExtIpcClient.GetLayout(true).Fences);
        Assert.True(ShellExtIpcClient.IsHostOnline());
        await host;
    }

    [Fact]
    public async Task ArrangeRemovesHiddenIconsOnlyWithALayout()
    {
        string desktop = Path.GetTempPath() + Guid.NewGuid(), config = desktop + "/.config"; // not an icon
        Directory.CreateDirectory(config + "/desktop-assistant-native");
        foreach (string name in new[] { "report.txt", "notes.md", "photo.jpg" })
            File.WriteAllText(Path.Combine(desktop, name), "");
        // Three icons becoming one means the blank line is skipped and " NOTES " still matches
        // notes.md despite the spaces and case.
        File.WriteAllText(config + "/desktop-assistant-native/hidden-desktop-icons.txt", "report.txt\n\n NOTES \n");
        Environment.SetEnvironmentVariable("DESKTOP_DIR", desktop);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        IntPtr verb0 = GCHandle.Alloc(new NativeMethods.CMINVOKECOMMANDINFO(), GCHandleType.Pinned).AddrOfPinnedObject();
        Func<int> icons = () => NativeMethods.SendMessage(
            DesktopIconArranger.FindDesktopListView(), NativeMethods.LVM_GETITEMCOUNT, IntPtr.Zero, IntPtr.Zero).ToInt32();

        // With no host, the command leaves all three icons.
        new DesktopContextMenuExt().InvokeCommand(verb0);
        Assert.Equal(3, icons());
        Task host = Serve();
        new DesktopContextMenuExt().InvokeCommand(verb0);
        await host;
        Assert.Equal(1, icons());
    }
}
