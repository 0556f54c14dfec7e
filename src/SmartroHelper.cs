/*
 * Builds byte frames: CatInitialize returns a fixed three-byte sequence, and TestPrint encodes a
 * test text with the current time, frames it with header fields and 0x1C separators, patches in
 * the total length, and then appends a check byte from createBcc before trimming the unused buffer
 * tail.
 */
using System;
using System.Text;

namespace SystemTrayApp
{
    public class SmartroHelper
    {
        
        public static byte[] CatInitialize()
        {
            byte[] buf = { 0x0C, 0x0C, 0x0C };
            return buf;
        }

        public static byte[] TestPrint()
        {
            string str = "TELVOTRO 연동 테스트입니다.\n";
            str += "출력일시 : " + Helper.getCurrentDateTime() + "\n";
            string str2 = new String(new char[] { (char)0x1D, (char)0x1D, (char)0x1D });
            str += str2;

            byte[] sendData = Encoding.GetEncoding(51949).GetBytes(str);

            string dataLen = String.Format("{0:D4}", sendData.Length);

            byte[] buf = new byte[10*1024];
            int pos = 0;
            buf[pos++] = 0x02;

            byte[] temp = Encoding.GetEncoding(51949).GetBytes("0000");
            for(int i = 0; i < temp.Length; i++)
            {
                buf[pos++] = temp[i];
            }

            byte[] temp2 = Encoding.GetEncoding(51949).GetBytes("5301");
            for (int i = 0; i < temp2.Length; i++)
            {
                buf[pos++] = temp2[i];
            }

            buf[pos++] = 0x1C;

            byte[] temp3 = Encoding.GetEncoding(51949).GetBytes("A1");
            for (int i = 0; i < temp3.Length; i++)
            {
                buf[pos++] = temp3[i];
            }

            buf[pos++] = 0x1C;

            byte[] temp4 = Encoding.GetEncoding(51949).GetBytes(dataLen);
            for (int i = 0; i < temp4.Length; i++)
            {
                buf[pos++] = temp4[i];
            }


            for (int i = 0; i < sendData.Length; i++)
            {
                buf[pos++] = sendData[i];
            }
            buf[pos++] = 0x1C;
            buf[pos++] = 0x1C;

            buf[pos++] = 0x03;



            // pos sits just past 0x03, so pos + 1 also counts the check byte; e.g. a 30-byte text
            // gives 17 header bytes + 30 + 3 = 50, and the length "0051" is written over
            // buf[1..4].
            string realSend = String.Format("{0:D4}", pos + 1);

            byte[] sTemp = Encoding.GetEncoding(51949).GetBytes(realSend);
            buf[1] = sTemp[0];
            buf[2] = sTemp[1];
            buf[3] = sTemp[2];
            buf[4] = sTemp[3];

            buf[pos++] = createBcc(buf);

            // The check byte is never zero because createBcc sets bit 0x20, so the backward scan
            // over the zero fill stops exactly at it.
            int l = buf.Length - 1;

            while(buf[l] == 0)
            {
                l--;
            }

            byte[] send = new byte[l+1];
            Array.Copy(buf, send, l+1);

            return send;
        }


        private static byte createBcc(byte[] buf)
        {
            // XORs bytes from index 1, after the start byte, up to the first zero, which is the
            // fill after 0x03 since the check byte is not yet written, then sets bit 0x20.
            byte lrc = 0x00;
            for (int i = 1; i < buf.Length; i++)
            {
                if (buf[i] == 0) break;
                Console.WriteLine("LRC = " + lrc + ", buf = " + buf[i]);
                lrc ^= buf[i];
            }
            lrc = (byte)(lrc | 0x20);
            return lrc;
        }
    }
}
