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
        private static extern bool WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filepath);

        public static string ReadIni(string sec, string key, string def)
        {
            // The size passed is the builder's capacity, so values are cut to 199 characters.
            StringBuilder retVal = new StringBuilder(200);
            GetPrivateProfileString(sec, key, def, retVal, retVal.Capacity, FILE_PATH);
            return retVal.ToString();
        }

        /// <summary>
        /// Returns false when WritePrivateProfileString fails, e.g. in a folder that is not writable.
        /// </summary>
        public static bool WriteIni(string sec, string key, string val)
        {
            Console.WriteLine("SECTION : {0},KEY : {1},VALUE:{2}", sec, key, val);
            return WritePrivateProfileString(sec, key, val, FILE_PATH);
        }

    }
}
