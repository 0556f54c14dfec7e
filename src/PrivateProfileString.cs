using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace SystemTrayApp
{
    static class PrivateProfileString
    {

        /// <summary>
        /// The INI file sits next to the executable, so writing to it needs write access to the
        /// install folder.
        /// </summary>
        private static string DOC_PATH = Application.StartupPath;
        private static string FILE_PATH = DOC_PATH + @"\PIG_BGS.ini";
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filepath);

        public static string ReadIni(string sec, string key, string def)
        {
            // StringBuilder has no set capacity, but 200 is passed as the size; a value longer
            // than the builder's default capacity can overrun it during marshalling, and values
            // are cut to 199 characters in any case.
            StringBuilder retVal = new StringBuilder();
            GetPrivateProfileString(sec, key, def, retVal, 200, FILE_PATH);
            return retVal.ToString();
        }

        /// <summary>
        /// The return value of WritePrivateProfileString is ignored, so a failed write does not
        /// report any error.
        /// </summary>
        public static void WriteIni(string sec, string key, string val)
        {
            Console.WriteLine("SECTION : {0},KEY : {1},VALUE:{2}", sec, key, val);
            WritePrivateProfileString(sec, key, val, FILE_PATH);
        }

    }
}
