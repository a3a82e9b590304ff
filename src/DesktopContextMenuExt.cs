/*
 * Adds two commands to Explorer's folder context menu and carries them out when picked. Initialize
 * records the folder's file-system path. QueryContextMenu inserts the two entries with consecutive
 * command ids starting at idCmdFirst. InvokeCommand maps offset 0 to a hidden-icon refresh through
 * DesktopIconArranger and offset 1 to a check of whether the host answers over IPC. Both commands
 * read state through ShellExtIpcClient and report their result in a message box, and _folderPath
 * is written only by Initialize and read only by ShowPing.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using DesktopAssistant.ShellContract;

namespace DesktopAssistant.ShellExt
{
    [ComVisible(true)]
    [Guid("A1B2C3D4-E5F6-7890-ABCD-EF1234567890")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("DesktopAssistant.ShellExt.ContextMenu")]
    public sealed class DesktopContextMenuExt : IShellExtInit, IContextMenu
    {
        /// <summary>
        /// MB_ICONERROR style flag, combined with MB_OK for the failure boxes.
        /// </summary>
        private const uint MbIconError = 0x00000010;

        /// <summary>
        /// Stays empty when the folder had no PIDL or no file-system path, and ShowPing then shows
        /// a placeholder.
        /// </summary>
        private string _folderPath = "";

        public void Initialize(IntPtr pidlFolder, IntPtr pDataObj, IntPtr hKeyProgId)
        {
            // Shell Extension 的 Initialize 由 Explorer 调用；顺手确保主程序已启动（用户也可只装扩展不启主程序）。
            try { FenceHost.EnsureStarted(); } catch { }
            // Reset before the lookup so a failed lookup on a reused instance does not keep the
            // previous folder's path.
            _folderPath = "";
            try
            {
                if (pidlFolder != IntPtr.Zero)
                {
                    // 260 is MAX_PATH, the buffer length SHGetPathFromIDList expects.
                    var sb = new System.Text.StringBuilder(260);
                    if (NativeMethods.SHGetPathFromIDList(pidlFolder, sb))
                        _folderPath = sb.ToString();
                }
            }
            catch { }
        }

        public int QueryContextMenu(
            IntPtr hMenu,
            uint indexMenu,
            uint idCmdFirst,
            uint idCmdLast,
            uint uFlags)
        {
            // When the shell asks only for the default verb, adding nothing keeps these entries
            // from becoming a folder's default action.
            if ((uFlags & NativeMethods.CMF_DEFAULTONLY) != 0)
                return 0;

            const uint MF_STRING = 0x00000400;

            NativeMethods.InsertMenu(
                hMenu,
                indexMenu,
                MF_STRING,
                new IntPtr(idCmdFirst),
                "桌面助手：按格子排列图标");

            // Placed right after the first entry with id idCmdFirst + 1, so its offset is 1, which
            // InvokeCommand and GetCommandString treat as the ping command.
            NativeMethods.InsertMenu(
                hMenu,
                indexMenu + 1,
                MF_STRING,
                new IntPtr(idCmdFirst + 1),
                "桌面助手：检测主程序");

            // Number of command ids used, the highest offset plus one: offsets 0 and 1 give 2.
            return 2;
        }

        public void InvokeCommand(IntPtr pici)
        {
            var info = Marshal.PtrToStructure<NativeMethods.CMINVOKECOMMANDINFO>(pici);
            long verb = info.lpVerb.ToInt64();

            // Only offsets 0 and 1 are handled, and any other value, such as a verb passed as a
            // string pointer, returns without action.
            if (verb < 0 || verb > 1)
                return;

            if (verb == 1)
            {
                ShowPing();
                return;
            }

            ApplyLayout();
        }

        private void ShowPing()
        {
            bool ok = ShellExtIpcClient.IsHostOnline();
            string folder = string.IsNullOrEmpty(_folderPath) ? "(桌面/未知)" : _folderPath;
            string text = ok
                ? "ShellExt 已加载，且主程序 IPC 在线。\n\n当前文件夹：\n" + folder
                : "ShellExt 已加载，但主程序 IPC 未在线。\n\n请先启动【桌面助手】（不要同时跑 ShellExt.Host）。\n\n当前文件夹：\n" + folder
                  + (string.IsNullOrEmpty(ShellExtIpcClient.LastError) ? "" : "\n\n诊断: " + ShellExtIpcClient.LastError);
            NativeMethods.MessageBox(IntPtr.Zero, text, "桌面助手 (ShellExt 试验)", NativeMethods.MB_OK);
        }

        private void ApplyLayout()
        {
            var snap = ShellExtIpcClient.GetLayout(true);
            // A null snapshot means no layout could be read, and the client's LastError is shown
            // if set, otherwise a generic hint.
            if (snap == null)
            {
                var err = string.IsNullOrEmpty(ShellExtIpcClient.LastError)
                    ? "无法读取布局。请先启动桌面助手。"
                    : ShellExtIpcClient.LastError;
                NativeMethods.MessageBox(IntPtr.Zero, err, "桌面助手：按格子排列图标", NativeMethods.MB_OK | MbIconError);
                return;
            }

            FenceHost.Pulse();
            try
            {
                string hiddenTxt = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "desktop-assistant-native", "hidden-desktop-icons.txt");
                // Reloads the list before removing so that changes to the file since the last run
                // take effect.
                DesktopIconArranger.ForceReloadHiddenNames(hiddenTxt);
                int removed = DesktopIconArranger.RemoveHiddenFromView();
                // The two removal passes are summed, and the message labels the total as
                // approximate.
                removed += DesktopIconArranger.RemoveHiddenByItemParam();
                NativeMethods.MessageBox(
                    IntPtr.Zero,
                    "已按 DeskGo 路线刷新隐藏（Remove 入格图标）。\n文件格由桌面助手 WPF 绘制；本次 Remove≈"
                    + removed + "。\n格子数: " + (snap.Fences?.Count ?? 0),
                    "桌面助手：按格子排列图标",
                    NativeMethods.MB_OK);
            }
            catch (Exception ex)
            {
                // Any exception from the reload or removal is shown here instead of escaping into
                // Explorer.
                NativeMethods.MessageBox(IntPtr.Zero, "刷新失败: " + ex.Message, "桌面助手：按格子排列图标", NativeMethods.MB_OK | MbIconError);
            }
        }

        public void GetCommandString(
            uint idCmd,
            uint uType,
            uint pReserved,
            System.Text.StringBuilder pszName,
            int cchMax)
        {
            // Ids above 1 are not ours, so the buffer is left untouched.
            if (idCmd > 1)
                return;

            string help = idCmd == 0
                ? "Apply DesktopAssistant experiment layout"
                : "Ping DesktopAssistant ShellExt IPC";

            if (pszName != null && cchMax > 0)
            {
                // One character is kept for the terminator: with cchMax 10, nine characters are
                // copied. The same text is returned for every uType.
                int len = Math.Min(help.Length, cchMax - 1);
                pszName.Clear();
                pszName.Append(help, 0, len);
            }
        }
    }
}
