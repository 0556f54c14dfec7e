/*
 * Builds a test print buffer, a fixed five-byte initialize frame, and approval request frames for
 * a payment terminal. The approval and cancel methods write a divcode into the caller's JObject;
 * the two self-cash methods keep the divcode it already holds. All of them go through reqApproval
 * to makeApprovalMsg. That method lays out variable-length fields separated by FS between STX and
 * ETX, then setLRC appends one check byte. The 4096-byte buffer is returned whole, so bytes after
 * the frame are zero.
 */
using System;
using System.Text;
using Newtonsoft.Json.Linq;

namespace SystemTrayApp
{
    public class KisHelper
    {
        private const byte STX = 0x02;
        private const byte EOT = 0x04;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;
        private const byte DC4 = 0x14;
        private const byte ESC = 0x1B;
        private const byte ENQ = 0x05;
        private const byte ETX = 0x03;
        private const byte FS = 0x1C;
        private const byte CR = 0x0D;
        /// <summary>
        /// Eight command bytes, then the text from index 8. Its five syllables encode to ten bytes
        /// in code page 51949, filling 8 to 17, so the two command bytes at 18 and 19 follow
        /// directly. The rest of the 1024 bytes stay zero.
        /// </summary>
        public static byte[] testPrintData() {
            byte[] data = new byte[1024];
            data[0] = 0x1B;
            data[1] = 0x40;
            data[2] = 0x1B;
            data[3] = 0x61;
            data[4] = 0x31;
            data[5] = 0x1D;
            data[6] = 0x21;
            data[7] = 0x10;
            Encoding KSC5601 = Encoding.GetEncoding(51949);
            byte[] tempByteArray = KSC5601.GetBytes("안녕하세요");
            Array.ConstrainedCopy(tempByteArray, 0, data, 8, tempByteArray.Length);
            data[18] = 0x1B;
            data[19] = 0x69;
            return data;
        }

        public static byte[] CatInitialize()
        {
            byte[] data = {
                0x10, 0x10, 0x10, 0x10, 0x10
            };
            return data;
        }

        /// <summary>
        /// All seven keys must be present, or ToString on the missing one throws, and amount must
        /// parse as an int. Each call uses message type "A0" and an empty tranDiv, which becomes an
        /// empty field.
        /// </summary>
        private static byte[] reqApproval(JObject payload)
        {
            string divCode = payload["divcode"].ToString();
            string cashType = payload["cashtype"].ToString();
            string amount = payload["amount"].ToString();
            string apprDate = payload["appdate"].ToString();
            string apprNo = payload["appnum"].ToString();
            string track2 = payload["track2"].ToString();
            string vat = payload["vat"].ToString();
            return makeApprovalMsg("A0", 0, divCode, "", amount, apprDate, apprNo, track2, cashType);
        }

        private static string getPosTransNum() {
            return (getCUrrentDate() + getCUrrentDate())
            .Replace(":", "").Replace(":", "").Replace(":", "").Replace("-", "")
            .Replace("-", "").Replace("-", "").Substring(2);
        }

        private static String getCUrrentDate()
        {
            return DateTime.Now.Year + "-" + DateTime.Now.Month + "-" + DateTime.Now.Date;
        }

        public static byte[] cardApproval(JObject data)
        {
            data["divcode"] = "D1";
            return reqApproval(data);
        }
        public static byte[] cashApproval(JObject data)
        {
            data["divcode"] = "CC";
            return reqApproval(data);
        }
        /// <summary>
        /// Uses divcode as the caller set it, so the object must already contain it.
        /// </summary>
        public static byte[] selfCashApproval(JObject data) {
            return reqApproval(data);
        }

        public static byte[] CardCancel(JObject data)
        {
            data["divcode"] = "D2";
            return reqApproval(data);
        }

        public static byte[] CashCancel(JObject data)
        {
            data["divcode"] = "CR";
            return reqApproval(data);
        }

        public static byte[] SelfCashCancel(JObject data)
        {
            return reqApproval(data);
        }


        /// <summary>
        /// dataLeng is the start index, 0 from reqApproval. "A0" writes 'A' and '0'; "CF" or any
        /// other value writes byte 0xCF and a space. Text goes in with Encoding.Default: the system
        /// ANSI code page on .NET Framework, UTF-8 on .NET Core.
        /// </summary>
        private static byte[] makeApprovalMsg(
                string msgType, int dataLeng, 
                string divCode, string tranDiv, 
                string amount, string apprDate, 
                string apprNo, string track2Data, 
                string cashType)
        {
            byte[] bf = null;
            byte[] sendData = new byte[4096];
            string defarea = tranDiv;
            sendData[dataLeng] = STX; //STX
            dataLeng++;
            switch (msgType)
            {
                case "CF":
                    sendData[dataLeng] = 0xCF;
                    dataLeng++;
                    sendData[dataLeng] = (byte)' ';
                    dataLeng++;
                    break;
                case "A0":
                    sendData[dataLeng] = (byte)'A';
                    dataLeng++;
                    sendData[dataLeng] = (byte) '0';
                    dataLeng++;
                    break;
                default:
                    sendData[dataLeng] = 0xCF;
                    dataLeng++;
                    sendData[dataLeng] = (byte)' ';
                    dataLeng++;
                    break;
            }
            bf = Encoding.Default.GetBytes(divCode);
            Array.ConstrainedCopy(bf, 0, sendData, dataLeng, bf.Length);
            dataLeng = dataLeng + bf.Length;

            // Three FS bytes in a row leave two empty fields between divCode and cashType.
            sendData[dataLeng] = FS;
            dataLeng++;
            sendData[dataLeng] = FS;
            dataLeng++;
            sendData[dataLeng] = FS;
            dataLeng++;
            bf = Encoding.Default.GetBytes(cashType);
            Array.ConstrainedCopy(bf, 0, sendData, dataLeng, bf.Length);
            dataLeng = dataLeng + bf.Length;
            sendData[dataLeng] = FS;
            dataLeng++;
            bf = Encoding.Default.GetBytes(amount);
            Array.ConstrainedCopy(bf, 0, sendData, dataLeng, bf.Length);
            dataLeng = dataLeng + bf.Length;
            sendData[dataLeng] = FS;
            dataLeng++;
            // Same tax formula as KiccHelper (11000 gives 1000), but written at its own length
            // with no padding.
            int t_Vat = int.Parse(amount) * 10 / 110;
            bf = Encoding.Default.GetBytes(t_Vat.ToString());
            Array.ConstrainedCopy(bf, 0, sendData, dataLeng, bf.Length);
            dataLeng = dataLeng + bf.Length;
            sendData[dataLeng] = FS;
            dataLeng++;
            string t_time = "0"; //부가가치사용금액 
            bf = Encoding.Default.GetBytes(t_time);
            Array.ConstrainedCopy(bf, 0, sendData, dataLeng, bf.Length);
            dataLeng = dataLeng + bf.Length;
            sendData[dataLeng] = FS;
            dataLeng++;
            bf = Encoding.Default.GetBytes(apprDate);
            Array.ConstrainedCopy(bf, 0, sendData, dataLeng, bf.Length);
            dataLeng = dataLeng + bf.Length;
            sendData[dataLeng] = FS;
            dataLeng++;
            bf = Encoding.Default.GetBytes(apprNo);
            Array.ConstrainedCopy(bf, 0, sendData, dataLeng, bf.Length);
            dataLeng = dataLeng + bf.Length;
            sendData[dataLeng] = FS;
            dataLeng++;
            // An empty field follows apprNo before the tranDiv area.
            sendData[dataLeng] = FS;
            dataLeng++;
            bf = Encoding.Default.GetBytes(defarea);
            Array.ConstrainedCopy(bf, 0, sendData, dataLeng, bf.Length);
            dataLeng = dataLeng + bf.Length;
            // Nine FS bytes, i.e. eight empty fields, before the closing "N".
            sendData[dataLeng] = FS;
            dataLeng++;
            sendData[dataLeng] = FS;
            dataLeng++;
            sendData[dataLeng] = FS;
            dataLeng++;
            sendData[dataLeng] = FS;
            dataLeng++;
            sendData[dataLeng] = FS;
            dataLeng++;
            sendData[dataLeng] = FS;
            dataLeng++;
            sendData[dataLeng] = FS;
            dataLeng++;
            sendData[dataLeng] = FS;
            dataLeng++;
            sendData[dataLeng] = FS;
            dataLeng++;
            bf = Encoding.Default.GetBytes("N");
            Array.ConstrainedCopy(bf, 0, sendData, dataLeng, bf.Length);
            dataLeng = dataLeng + bf.Length;
            sendData[dataLeng] = ETX;
            //ETX포함
            dataLeng++;
            dataLeng = setLRC(dataLeng, sendData);
            return sendData;
        }

        private static byte getLRC(byte[] payload, int dataLeng)
        {
            byte payloadCrc = 0x0000;
            for (int i = 1; i < dataLeng; i++)
            {
                payloadCrc = (byte)(payloadCrc ^ payload[i]);
            }

            payloadCrc |= 'a' - 'A';
            return payloadCrc;
        }

        /// <summary>
        /// Starts at 0 when the frame begins with STX, or at CR otherwise. It XORs bytes from index
        /// 1 up to the first ETX, then the ETX itself, and ORs in 0x20 ('a' - 'A'), so 0x41 becomes
        /// 0x61. The byte is stored right after the ETX, and the length grows by one.
        /// </summary>
        private static int setLRC(int dataLen, byte[] sendData) {
            byte ret = 0x0000;
            if (sendData[0] != STX)
            {
                ret = CR; // LRC 체크
            }
            int i = 0;
            i = 1 /* STX 제거 */;
            // The scan ends at the first 0x03 byte after index 1, wherever it occurs.
            while (sendData[i] != ETX && i < dataLen)
            {
                ret = (byte) (ret ^ sendData[i]);
                i++;
            }
            ret = (byte) (ret ^ sendData[i++]); // ETX 에 대한 XOR
            ret |= 'a' - 'A';
            /* LRV Small Letter */
            sendData[i] = ret;
            dataLen++;
            return dataLen;
        }
    }
}
