/*
 * Explorer asks this copy hook before a folder is copied or moved. It vetoes a copy or move whose
 * destination resolves to the source item itself, and it lets every other operation through. The
 * constructor and each callback also try to start the host, and they ignore any failure.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DesktopAssistant.ShellExt
{
    /// <summary>
    /// 拖拽/复制进入桌面文件夹时的 Copy Hook。
    /// 拒绝把项目移动/复制到其自身所在位置，其它操作放行。
    /// </summary>
    [ComVisible(true)]
    [Guid("C3D4E5F6-A7B8-4901-CDEF-1234567890AB")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("DesktopAssistant.ShellExt.CopyHook")]
    public sealed class DesktopCopyHook : ICopyHookW
    {
        // FO_MOVE / FO_COPY（Shell 常量）
        private const uint FoMove = 0x0001;
        /// <summary>
        /// Operations other than these two, such as delete or rename, are never vetoed.
        /// </summary>
        private const uint FoCopy = 0x0002;

        public DesktopCopyHook()
        {
            // Failure is swallowed so that a host startup error never stops the hook from being
            // created.
            try { FenceHost.EnsureStarted(); } catch { }
        }

        public uint CopyCallback(
            IntPtr hwnd,
            uint wFunc,
            uint wFlags,
            string pszSrcFile,
            uint dwSrcAttribs,
            string pszDestFile,
            uint dwDestAttribs)
        {
            try { FenceHost.EnsureStarted(); } catch { }

            // 移动/复制到自身所在位置时拒绝，其它情况放行
            if (IsSameDesktopLocation(wFunc, pszSrcFile, pszDestFile))
                return NativeMethods.IDNO;
            // IDYES lets the shell go ahead with the operation.
            return NativeMethods.IDYES;
        }

        private static bool IsSameDesktopLocation(uint wFunc, string src, string dest)
        {
            if (wFunc != FoMove && wFunc != FoCopy)
                return false;
            if (string.IsNullOrWhiteSpace(src) || string.IsNullOrWhiteSpace(dest))
                return false;
            try
            {
                // Trailing separators are trimmed so "C:\A\" and "C:\A" compare equal after
                // normalisation, ignoring case.
                src = Path.GetFullPath(src.TrimEnd('\\', '/'));
                dest = Path.GetFullPath(dest.TrimEnd('\\', '/'));
                if (string.Equals(src, dest, StringComparison.OrdinalIgnoreCase))
                    return true;
                // 拖到桌面文件夹：dest 是目录，src 是其中的项
                if (Directory.Exists(dest) && !Directory.Exists(src))
                {
                    // Example: src C:\Desk\a.txt with dest C:\Desk gives target C:\Desk\a.txt,
                    // which equals src, so the copy is vetoed. A source that is itself a directory
                    // skips this check.
                    var target = Path.Combine(dest, Path.GetFileName(src));
                    if (string.Equals(src, target, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            catch { return false; }
            return false;
        }
    }
}
