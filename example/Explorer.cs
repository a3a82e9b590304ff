// Explorer's part: "FOLDER VERB" (0 arrange, 1 ping) or "copy SRC DEST" (a move).
using System;
using System.Runtime.InteropServices;
using System.Text;
using DesktopAssistant.ShellExt;

static class Explorer
{
    static void Main(string[] args)
    {
        if (args[0] == "copy")
        {
            Console.WriteLine(new DesktopCopyHook().CopyCallback(IntPtr.Zero, 1 /* FO_MOVE */, 0, args[1], 0, args[2], 0) == 7 /* IDNO */ ? "refused" : "allowed");
            return;
        }
        var menu = new DesktopContextMenuExt();
        menu.Initialize(Marshal.StringToHGlobalUni(args[0]), IntPtr.Zero, IntPtr.Zero);
        menu.QueryContextMenu(IntPtr.Zero, 0, 100, 200, 0);
        long verb = long.Parse(args[1]);
        var help = new StringBuilder(64);
        menu.GetCommandString((uint)verb, 1, 0, help, 64);
        Console.WriteLine("help: " + help);
        // A 64-bit CMINVOKECOMMANDINFO: cbSize and fMask, hwnd, lpVerb.
        menu.InvokeCommand(GCHandle.Alloc(new[] { 0, 0, verb }, GCHandleType.Pinned).AddrOfPinnedObject());
    }
}
