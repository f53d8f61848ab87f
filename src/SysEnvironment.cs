/*
 * Reads and extends the machine-wide Path under HKLM. CheckSysEnvironmentExist compares each
 * trimmed entry without regard to case, and SetPathAfter reads the current value before reopening
 * the key to write the longer one.
 */
using System;
using System.Linq;
using Microsoft.Win32;

namespace 摸鱼神器
{
    /// <summary>
    /// The machine-wide Path, kept in the registry as a ';'-separated list of folders.
    /// </summary>
    public static class SysEnvironment
    {
        const string environmentKey = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";

        static string GetPath()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(environmentKey))
            {
                // DoNotExpandEnvironmentNames keeps %VAR% entries as written, so writing the value
                // back leaves them unexpanded; a missing key or value gives "".
                return key?.GetValue("Path", "", RegistryValueOptions.DoNotExpandEnvironmentNames) as string ?? "";
            }
        }
        public static bool CheckSysEnvironmentExist(string path)
        {
            return GetPath().Split(';').Any(x => string.Equals(x.Trim(), path, StringComparison.OrdinalIgnoreCase));
        }
        public static void SetPathAfter(string path)
        {
            string old = GetPath();
            using (var key = Registry.LocalMachine.CreateSubKey(environmentKey))
            {
                // The ';' goes in only where needed: "C:\a" plus "D:\b" gives "C:\a;D:\b", while
                // "" or "C:\a;" are joined directly.
                key.SetValue("Path", old.Length == 0 || old.EndsWith(";") ? old + path : old + ";" + path, RegistryValueKind.ExpandString);
            }
        }
    }
}
