/*
 * Two helpers that log errors to SysLog and never throw. One resolves a .lnk target through the
 * WScript.Shell COM object, found late-bound by its ProgID; it returns "" off Windows or on any
 * failure. The other deletes the NorreVo folder under the temp path.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Common
{
    public static class Utility
    {
        // ショートカット (.lnk) のリンク先。取れなければ ""
        public static string GetShortcutTarget(string lnkPath)
        {
            if (!OperatingSystem.IsWindows())
                return "";

            object shell = null;
            object shortcut = null;
            try
            {
                Type type = Type.GetTypeFromProgID("WScript.Shell");
                if (type == null)
                    return "";
                shell = Activator.CreateInstance(type);
                // The shell object comes from a ProgID rather than a typed reference, so
                // CreateShortcut is called through reflection. The result is then cast to
                // IWshShortcut to read TargetPath.
                shortcut = type.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { lnkPath });
                var link = (IWshRuntimeLibrary.IWshShortcut)shortcut;
                return link.TargetPath ?? "";
            }
            catch (Exception ex)
            {
                SysLog.WriteError(typeof(Utility), ex.ToString(), "GetShortcutTarget");
                return "";
            }
            finally
            {
                // Release happens in finally, so the normal path and the catch path both free the
                // COM objects. The null checks cover failures that occur before either object was
                // created.
                if (shortcut != null && Marshal.IsComObject(shortcut))
                    Marshal.ReleaseComObject(shortcut);
                if (shell != null && Marshal.IsComObject(shell))
                    Marshal.ReleaseComObject(shell);
            }
        }

        // 一時フォルダ (%TEMP%\NorreVo) を消す
        public static void CleanupTemporaryDirectory()
        {
            string path = Path.Combine(Path.GetTempPath(), "NorreVo");
            try
            {
                // The recursive delete also removes the folder's contents. If it fails, for
                // example because a file is in use, the error is only logged and part of the
                // folder may remain.
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
            }
            catch (Exception ex)
            {
                SysLog.WriteError(typeof(Utility), ex.ToString(), "CleanupTemporaryDirectory");
            }
        }
    }
}
