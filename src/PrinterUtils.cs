using System.ComponentModel;
using System.Runtime.InteropServices;

namespace lanrinia
{
    public static class PrinterUtils
    {
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetDefaultPrinter(string name);

        /// <summary>
        /// Makes the named printer the Windows default; throws when it is not installed or the call fails.
        /// </summary>
        public static void ChangeDefaultPrinter(string name)
        {
            if (!SetDefaultPrinter(name))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }
    }
}
