/*
 * Declares the shell's COM interfaces and the user32 and shell32 calls, structs and message
 * numbers the extension uses. The module-wide Unicode default makes strings wide and binds the W
 * entry points of functions named without a suffix.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

[module: DefaultCharSet(CharSet.Unicode)]

namespace DesktopAssistant.ShellExt
{
    // The shell's COM interfaces, as Explorer calls them.
    [ComImport, Guid("000214E8-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellExtInit
    {
        void Initialize(IntPtr pidlFolder, IntPtr pDataObj, IntPtr hKeyProgId);
    }

    [ComImport, Guid("000214E4-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IContextMenu
    {
        /// <summary>
        /// PreserveSig hands the HRESULT back as an int instead of mapping it to an exception;
        /// QueryContextMenu reports the number of items it added in it.
        /// </summary>
        [PreserveSig]
        int QueryContextMenu(IntPtr hMenu, uint indexMenu, uint idCmdFirst, uint idCmdLast, uint uFlags);
        /// <summary>
        /// Without PreserveSig, an exception thrown by the implementation reaches the caller as a
        /// failure HRESULT.
        /// </summary>
        void InvokeCommand(IntPtr pici);
        void GetCommandString(uint idCmd, uint uType, uint pReserved, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cchMax);
    }

    [ComImport, Guid("000214FC-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICopyHookW
    {
        /// <summary>
        /// The uint returned is a message-box answer: IDYES lets the operation go on, and IDNO
        /// refuses it.
        /// </summary>
        [PreserveSig]
        uint CopyCallback(IntPtr hwnd, uint wFunc, uint wFlags, [MarshalAs(UnmanagedType.LPWStr)] string pszSrcFile,
            uint dwSrcAttribs, [MarshalAs(UnmanagedType.LPWStr)] string pszDestFile, uint dwDestAttribs);
    }

    internal static class NativeMethods
    {
        public const uint CMF_DEFAULTONLY = 0x1, MB_OK = 0x0, IDYES = 6, IDNO = 7;
        /// <summary>
        /// List-view messages are LVM_FIRST (0x1000) plus each message's offset.
        /// </summary>
        public const uint LVM_GETITEMCOUNT = 0x1004, LVM_DELETEITEM = 0x1008, LVM_GETITEMW = 0x104B, LVM_GETITEMTEXTW = 0x1073, LVIF_PARAM = 0x4;

        /// <summary>
        /// Only the first four fields are declared; on 64-bit the two uints fill eight bytes, so
        /// hwnd sits at 8 and lpVerb at 16.
        /// </summary>
        public struct CMINVOKECOMMANDINFO { public uint cbSize, fMask; public IntPtr hwnd, lpVerb; }

        public struct LVITEM
        {
            public uint mask; public int iItem, iSubItem; public uint state, stateMask;
            public IntPtr pszText; public int cchTextMax, iImage; public IntPtr lParam;
        }

        [DllImport("shell32.dll")]
        public static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath);

        [DllImport("user32.dll")]
        public static extern bool InsertMenu(IntPtr menu, uint position, uint flags, IntPtr id, string text);

        [DllImport("user32.dll")]
        public static extern int MessageBox(IntPtr hwnd, string text, string caption, uint type);

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string cls, string name);

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindowEx(IntPtr parent, IntPtr after, string cls, string name);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Passes LVITEM by reference so the list view can fill its fields, such as lParam, in
        /// place.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, ref LVITEM item);
    }
}
