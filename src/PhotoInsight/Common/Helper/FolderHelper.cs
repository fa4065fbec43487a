using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace PhotoInsight.Common.Helper
{
    public static class FolderHelper
    {
        private static string programPath =
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PhotoInsight");

        public static void OverrideProgramPath(string path)
        {
            programPath = path;
        }

        /// <summary>An absolute name stands as it is.</summary>
        public static string GetDatabasePath(string name)
        {
            return Path.Combine(programPath, name);
        }

        /// <summary>
        /// ACLs exist only on Windows (Mono throws PlatformNotSupportedException), so elsewhere the
        /// folder is only created.
        /// </summary>
        public static void CreateSharedFolders(string path, bool inherit)
        {
            Directory.CreateDirectory(path);
            if (!IsWindows())
                return;
            var inheritance = inherit
                                      ? InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit
                                      : InheritanceFlags.None;
            DirectorySecurity security = Directory.GetAccessControl(path);
            security.AddAccessRule(new FileSystemAccessRule(Everyone(), FileSystemRights.FullControl, inheritance,
                                                            PropagationFlags.None, AccessControlType.Allow));
            Directory.SetAccessControl(path, security);
        }

        public static void CreateSharedFile(string path)
        {
            if (!IsWindows())
                return;
            FileSecurity security = File.GetAccessControl(path);
            security.AddAccessRule(new FileSystemAccessRule(Everyone(), FileSystemRights.FullControl, AccessControlType.Allow));
            File.SetAccessControl(path, security);
        }

        private static SecurityIdentifier Everyone()
        {
            return new SecurityIdentifier(WellKnownSidType.WorldSid, null);
        }

        private static bool IsWindows()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT;
        }
    }
}
