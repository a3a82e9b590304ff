/*
 * Reads a list of file names, compared case-insensitively, and deletes matching items from the
 * desktop's list view. Both removal methods share one loop and differ only in how an item's name
 * is read: the shown label, or the file name behind its pidl. Nothing is removed until
 * ForceReloadHiddenNames has filled the set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace DesktopAssistant.ShellExt
{
    // Removes the icons in fences from the desktop's list view; in Explorer's process, with its own buffers.
    internal static class DesktopIconArranger
    {
        private static HashSet<string> _hiddenNames = new HashSet<string>();
        /// <summary>
        /// 520 bytes are 260 UTF-16 characters, matching cchTextMax below; it is allocated once and
        /// shared by every text read.
        /// </summary>
        private static readonly IntPtr TextBuffer = Marshal.AllocHGlobal(520);

        public static void ForceReloadHiddenNames(string path) => _hiddenNames = new HashSet<string>(
            (File.Exists(path) ? File.ReadAllLines(path) : new string[0]).Select(l => l.Trim()).Where(l => l != ""),
            StringComparer.OrdinalIgnoreCase);

        public static int RemoveHiddenFromView() => RemoveWhere((view, i) =>
        {
            var item = new NativeMethods.LVITEM { pszText = TextBuffer, cchTextMax = 260 };
            // The message returns the count of characters copied, which is exactly how many are
            // read back from the buffer.
            return Marshal.PtrToStringUni(TextBuffer, NativeMethods.SendMessage(view, NativeMethods.LVM_GETITEMTEXTW, new IntPtr(i), ref item).ToInt32());
        });

        // By the item's pidl: catches items shown without their extension.
        public static int RemoveHiddenByItemParam() => RemoveWhere((view, i) =>
        {
            var item = new NativeMethods.LVITEM { mask = NativeMethods.LVIF_PARAM, iItem = i };
            var path = new StringBuilder(260);
            // A failed lookup gives "", which never matches because blank lines are dropped when
            // the set is loaded.
            return NativeMethods.SendMessage(view, NativeMethods.LVM_GETITEMW, IntPtr.Zero, ref item) != IntPtr.Zero
                && NativeMethods.SHGetPathFromIDList(item.lParam, path) ? Path.GetFileName(path.ToString()) : "";
        });

        internal static IntPtr FindDesktopListView() => NativeMethods.FindWindowEx(
            NativeMethods.FindWindowEx(NativeMethods.FindWindow("Progman", null), IntPtr.Zero, "SHELLDLL_DefView", null),
            IntPtr.Zero, "SysListView32", null);

        private static int RemoveWhere(Func<IntPtr, int, string> nameOf)
        {
            IntPtr view = FindDesktopListView();
            int count = view == IntPtr.Zero ? 0 : NativeMethods.SendMessage(view, NativeMethods.LVM_GETITEMCOUNT, IntPtr.Zero, IntPtr.Zero).ToInt32();
            // Runs from the last index down so a deletion does not shift items not yet visited;
            // only successful deletions are counted.
            return Enumerable.Range(0, count).Reverse().Count(i => _hiddenNames.Contains(nameOf(view, i))
                && NativeMethods.SendMessage(view, NativeMethods.LVM_DELETEITEM, new IntPtr(i), IntPtr.Zero) != IntPtr.Zero);
        }
    }
}
