// Stand-in for the Sewoo printer maker's LKPrint SDK, which is not served anywhere.
// Only the calls Hardware makes; it prints with ESC/POS commands on the named serial port.
using System.IO.Ports;
using System.Text;

namespace SystemTrayApp
{
    public static class LKPrint
    {
        private static SerialPort port;
        private static readonly Encoding euckr = Encoding.GetEncoding(51949);

        /// <summary>Returns 0 when the port is open, -1 when it cannot be opened.</summary>
        public static int OpenPort(string portName, int baud)
        {
            try
            {
                ClosePort();
                port = new SerialPort(portName, baud);
                port.Open();
                return 0;
            }
            catch (System.Exception)
            {
                port = null;
                return -1;
            }
        }

        public static int ClosePort()
        {
            if (port != null)
            {
                port.Close();
                port = null;
            }
            return 0;
        }

        /// <summary>GS W: printing area width in dots.</summary>
        public static int PrintingWidth(int width)
        {
            return Write(0x1D, 0x57, (byte)(width & 0xFF), (byte)(width >> 8));
        }

        /// <summary>ESC @: initialize the printer.</summary>
        public static int PrintStart()
        {
            return Write(0x1B, 0x40);
        }

        /// <summary>Waits until every queued byte has left the port.</summary>
        public static int PrintStop()
        {
            if (port == null)
                return -1;
            while (port.BytesToWrite > 0) { }
            return 0;
        }

        /// <summary>Feeds and cuts (GS V 66 0).</summary>
        public static int CutPaper()
        {
            return Write(0x1D, 0x56, 0x42, 0x00);
        }

        /// <summary>
        /// ESC a align (0 left, 1 center, 2 right), ESC ! option (font and emphasis bits), GS ! size
        /// (character width and height), then the text in code page 51949.
        /// </summary>
        public static int PrintText(string text, int align, int option, int size)
        {
            if (Write(0x1B, 0x61, (byte)align, 0x1B, 0x21, (byte)option, 0x1D, 0x21, (byte)size) != 0)
                return -1;
            return Write(euckr.GetBytes(text));
        }

        private static int Write(params byte[] data)
        {
            if (port == null || !port.IsOpen)
                return -1;
            port.Write(data, 0, data.Length);
            return 0;
        }
    }
}
