using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace PhotoInsightCore.Feedback
{
    /// <summary>Writes a dump of this process through dbghelp; Windows only.</summary>
    public static class MiniDump
    {
        private const int MiniDumpWithFullMemory = 0x2;

        [DllImport("dbghelp.dll", SetLastError = true)]
        private static extern bool MiniDumpWriteDump(IntPtr process, int processId, IntPtr file, int dumpType,
                                                     IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);

        public static void CreateMiniDump(string fileName)
        {
            using (var file = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            using (Process process = Process.GetCurrentProcess())
            {
                if (!MiniDumpWriteDump(process.Handle, process.Id, file.SafeFileHandle.DangerousGetHandle(),
                                       MiniDumpWithFullMemory, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero))
                    throw new IOException("MiniDumpWriteDump failed with error " + Marshal.GetLastWin32Error());
            }
        }
    }
}
