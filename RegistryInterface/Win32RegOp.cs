/*
 * Saves a registry key to a file and restores a key from a file through advapi32 calls, and
 * launches regedit.exe when the native save or restore call fails. Both public methods follow the
 * same sequence. They enable a privilege on the current identity's token, backup for saving and
 * restore for restoring. They then map the root name to a predefined handle, open the key, call
 * RegSaveKey or RegRestoreKey, and close the handle. They return 1 when the native call succeeds
 * or the regedit process is started, and 0 when the key cannot be opened or an exception is
 * thrown.
 */
using System;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Diagnostics;
using System.Security.Principal;
namespace RegistryInterface
{
    /// <summary>
    /// Holds no instance state; an instance is needed only because getRootHandle and the two public
    /// methods are instance members.
    /// </summary>
    public class Win32RegOp
    {
        /// <summary>
        /// A null system name looks the privilege up on the local machine; on success luid receives
        /// that privilege's identifier.
        /// </summary>
        [DllImport("advapi32", CharSet=CharSet.Auto)]
        public static extern bool LookupPrivilegeValue(string sysname, string privname, ref LUID luid);
        /// <summary>
        /// With the disable-all flag false, only the privileges listed in newstate change; zero
        /// oldstate and retlen pointers mean the previous state is not returned.
        /// </summary>
        [DllImport("advapi32", CharSet=CharSet.Auto)]
        public static extern bool AdjustTokenPrivileges(IntPtr handle, bool dsall, ref TOKEN_PRIVILEGES newstate, int len, IntPtr oldstate, IntPtr retlen);
        /// <summary>
        /// Sequential layout keeps the two halves in native order, so the 64-bit identifier
        /// marshals as Windows expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
        public struct LUID
        {
            public uint LowPart;
            public uint HighPart;
        };
        /// <summary>
        /// The single luid and Attributes pair is inlined, so this struct can describe exactly one
        /// privilege entry.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
        public struct TOKEN_PRIVILEGES
        {
            public uint PrivilegeCount;
            public LUID luid;
            public uint Attributes;
        }
        public const int TOKEN_ADJUST_PRIVILEGES = 32;
        public const int TOKEN_QUERY = 8;
        public const int SE_PRIVILEGE_ENABLED = 2;
        /// <summary>
        /// Privilege names resolved by LookupPrivilegeValue; saveHive enables the backup name and
        /// restoreHive enables the restore name.
        /// </summary>
        public const string SE_RESTORE_NAME = "SeRestorePrivilege";
        public const string SE_BACKUP_NAME = "SeBackupPrivilege";
        public const string SE_TCB_NAME = "SeTcbPrivilege";
        /// <summary>
        /// Like the other Reg* imports, this returns a Win32 error code, where 0 means success;
        /// every caller here tests the result against 0.
        /// </summary>
        [DllImport("advapi32.dll",SetLastError=true, CharSet=CharSet.Auto)]
        public static extern int RegOpenKeyEx(IntPtr hKey,
        string lpSubKey, int ulOptions, int RegSam, ref IntPtr phKey);
         [DllImport("advapi32.dll", SetLastError=true, CharSet=CharSet.Auto)]
        public static extern int RegSaveKey(IntPtr hKey,
        string lpFile, IntPtr lpSecurityAttributes);
        [DllImport("advapi32.dll", SetLastError=true, CharSet=CharSet.Auto)]
        public static extern int RegRestoreKey(IntPtr hKey,
        string lpFile, IntPtr lpSecurityAttributes);
        [DllImport("advapi32.dll", SetLastError=true, CharSet=CharSet.Auto)]
        public static extern int RegCloseKey(IntPtr phKey);
        [DllImport("advapi32.dll", SetLastError=true, CharSet=CharSet.Auto)]
        public static extern int RegLoadKey(IntPtr hKey,
        string lpSubKey, string lpFile);
        [DllImport("advapi32.dll", SetLastError=true, CharSet=CharSet.Auto)]
        public static extern int RegUnLoadKey(IntPtr hKey,
        string lpSubKey);
        /// <summary>
        /// Maps a root key name to its predefined Win32 handle value, a pointer-sized handle whose
        /// 32-bit value is sign-extended as Windows defines it. Any name not listed maps to 0,
        /// which RegOpenKeyEx will then reject.
        /// </summary>
        private IntPtr getRootHandle(string rootString)
        {
            if(rootString == "HKEY_CLASSES_ROOT")
                 return new IntPtr(unchecked((int)0x80000000));
            else if(rootString == "HKEY_CURRENT_USER")
                 return new IntPtr(unchecked((int)0x80000001));
            else if(rootString == "HKEY_LOCAL_MACHINE")
                 return new IntPtr(unchecked((int)0x80000002));
            else if(rootString == "HKEY_USERS")
                 return new IntPtr(unchecked((int)0x80000003));
            else if(rootString == "HKEY_PERFORMANCE_DATA")
                 return new IntPtr(unchecked((int)0x80000004));
            else if(rootString == "HKEY_CURRENT_CONFIG")
                 return new IntPtr(unchecked((int)0x80000005));
            else if(rootString == "HKEY_DYN_DATA")
                 return new IntPtr(unchecked((int)0x80000006));
            else return IntPtr.Zero;
        }
        /// <summary>
        /// Wraps a command-line argument in double quotes after removing any embedded quotes, so
        /// a"b becomes "ab" and null becomes "".
        /// </summary>
        private static string quoteArgument(string value)
        {
            if (value == null)
                return "\"\"";
            return "\"" + value.Replace("\"", "") + "\"";
        }
        /// <summary>
        /// Returns 1 when RegSaveKey succeeds or when regedit is started as a fallback, and 0 when
        /// the key cannot be opened or any exception occurs.
        /// </summary>
        public  int saveHive(string lpFile, string lpSubKey, string rootString)
        {
            try
            {
                IntPtr key = IntPtr.Zero;
                // The token of the current Windows identity is the token whose privileges are
                // adjusted below.
                WindowsIdentity wi = WindowsIdentity.GetCurrent();
                IntPtr pToken = wi.Token;

                IntPtr pPrevState = IntPtr.Zero;
                IntPtr pRetLen = IntPtr.Zero;

                LUID luid = new LUID();
                bool ok = LookupPrivilegeValue(null, SE_BACKUP_NAME, ref luid);

                TOKEN_PRIVILEGES tp = new TOKEN_PRIVILEGES();
                // TOKEN_PRIVILEGES holds exactly one privilege entry, so the count must stay 1 to
                // match the struct size passed below.
                tp.PrivilegeCount = 1;
                tp.luid = luid;
                tp.Attributes = SE_PRIVILEGE_ENABLED;

                bool bret = AdjustTokenPrivileges(pToken, false, ref tp, Marshal.SizeOf(tp), pPrevState, pRetLen);
                object lockObj = bret;
                System.Threading.Monitor.Enter(lockObj);
                // Passing the root name as the subkey selects the root itself, so saveHive(file,
                // "HKEY_USERS", "HKEY_USERS") opens HKEY_USERS with an empty subkey path.
                if (rootString == lpSubKey)
                        {
                            if (RegOpenKeyEx(getRootHandle(rootString), "", 0, 0xf003f, ref key) != 0)
                            {
                                RegCloseKey(key);
                                return 0;
                            }
                        }
                        else
                        {
                            if (RegOpenKeyEx(getRootHandle(rootString), lpSubKey, 0, 0xf003f, ref key) != 0)
                            {
                                RegCloseKey(key);
                                return 0;
                            }
                        }
                
                     // RegSaveKey writes the opened key and its subtree to lpFile.
                     int ret = RegSaveKey(key, lpFile, IntPtr.Zero);
                     if (ret != 0)
                     {
                        RegCloseKey(key);
                        string cmd = "regedit.exe";
                        // For file out.reg, root HKEY_USERS and subkey S, the arguments become /e
                        // "out.reg" "HKEY_USERS\S".
                        string args = "/e " + quoteArgument(lpFile) + " " + quoteArgument(rootString + "\\" + lpSubKey);
                        ProcessStartInfo procStart = new ProcessStartInfo(cmd, args);
                        // Process.Start returns without waiting, so the 1 returned next means only
                        // that regedit was started, not that its export finished.
                        Process myProc = System.Diagnostics.Process.Start(procStart);
                        return 1 ;
                     }
                    
                 RegCloseKey(key);
                System.Threading.Monitor.Exit(lockObj);
            }
            catch (Exception)
            {
                return 0;
            }
            return 1;
        }
        /// <summary>
        /// Mirrors saveHive, but enables the restore privilege, loads lpFile over the opened key,
        /// and falls back to a silent regedit import of lpFile.
        /// </summary>
        public  int restoreHive(string lpFile, string lpSubKey, string rootString)
        {
           try
           {
             IntPtr key = IntPtr.Zero;
                WindowsIdentity wi = WindowsIdentity.GetCurrent();
                IntPtr pToken = wi.Token;

                IntPtr pPrevState = IntPtr.Zero;
                IntPtr pRetLen = IntPtr.Zero;

                LUID luid = new LUID();
                bool ok = LookupPrivilegeValue(null, SE_RESTORE_NAME , ref luid);

                TOKEN_PRIVILEGES tp = new TOKEN_PRIVILEGES();
                tp.PrivilegeCount = 1;
                tp.luid = luid;
                tp.Attributes = SE_PRIVILEGE_ENABLED;

                bool bret = AdjustTokenPrivileges(pToken, false, ref tp, Marshal.SizeOf(tp), pPrevState, pRetLen);
                object lockObj = bret;
                System.Threading.Monitor.Enter(lockObj);

                if (rootString == lpSubKey)
                    {
                        // When the subkey equals the root name, a null subkey opens the root key
                        // itself.
                        if (RegOpenKeyEx(getRootHandle(rootString), null, 0, 0xf003f, ref key) != 0)
                        {
                            RegCloseKey(key);
                            return 0;
                        }
                    }
                    else
                    {
                        if (RegOpenKeyEx(getRootHandle(rootString), lpSubKey, 0, 0xf003f, ref key) != 0)
                        {
                            RegCloseKey(key);
                            return 0;
                        }
                    }

                  RegistryPermission p = new RegistryPermission(RegistryPermissionAccess.AllAccess, rootString + "\\" + lpSubKey);
                     // RegRestoreKey replaces the contents of the opened key with the data stored
                     // in lpFile.
                     int ret = RegRestoreKey(key, lpFile, IntPtr.Zero);
                     if (ret != 0)
                     {
                       RegCloseKey(key);
                        string cmd = "regedit.exe";
                        // The /s switch makes regedit import lpFile without prompting; the target
                        // key comes from the file's contents, not from lpSubKey.
                        string args = "/s " + quoteArgument(lpFile);
                        ProcessStartInfo procStart = new ProcessStartInfo(cmd, args);
                        Process myProc = System.Diagnostics.Process.Start(procStart);
                        return 1;
                     }
                RegCloseKey(key);
               System.Threading.Monitor.Exit(lockObj);
           }
           catch (Exception)
           {
               return 0;
           }
           return 1;
        }
    }
}
