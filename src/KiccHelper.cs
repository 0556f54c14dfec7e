/*
 * Builds request frames for a card terminal in 1024-byte buffers. Each frame starts with STX and
 * header bytes, then the fields, then ETX, then two CRC bytes from getCRC computed over everything
 * after STX through ETX. The six public approval and cancel methods write a division code into the
 * caller's JObject and hand it to reqApproval, which lays out fixed-width fields. CatInitialize
 * builds a short fixed frame the same way. Buffers are returned whole, so bytes past the frame
 * stay zero and no length is returned.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;

namespace SystemTrayApp
{
    public class KiccHelper
    {
        public static byte[] CatInitialize() 
        {
            byte[] sendData = new byte[1024];
            int dataLeng = 0;

            //stx+길이+응답+시간(BCD6자리)나머지+etx+crc(2자리)
            sendData[dataLeng++] = (byte)'\u0002';
            sendData[dataLeng++] = (byte)'\u0000';
            sendData[dataLeng++] = (byte)'\u0007';
            sendData[dataLeng++] = (byte)'\u0004';
            sendData[dataLeng++] = 253;
            sendData[dataLeng++] = (byte)'\u0054';//T
            sendData[dataLeng++] = (byte)'\u004d';//M
            
            sendData[dataLeng++] = (byte) '\u0003';
            
            int[] crc;
            List<byte> crcPayload=new List<byte>();
                    
            // The CRC covers index 1 through the ETX, leaving out STX. That is 7 bytes here, and
            // the two CRC bytes land at indexes 8 and 9.
            for (int i = 1; i < dataLeng; i++)
            {
                crcPayload.Add( sendData[i]);
            }
            
            crc= getCRC(crcPayload.ToArray(),crcPayload.ToArray().Length);
            
            sendData[dataLeng++] = (byte) crc[0];
            sendData[dataLeng++] = (byte) crc[1];
            
            return sendData;
        }

        /// <summary>
        /// Each of these entry points writes divcode into the caller's JObject, which keeps the
        /// change after the call.
        /// </summary>
        public static byte[] cardApproval(JObject data)
        {
            data["divcode"] = "D1";
            return reqApproval(data);
        }
        public static byte[] cashApproval(JObject data)
        {
            data["divcode"] = "B1";
            return reqApproval(data);
        }
        /// <summary>
        /// B3 takes the approvals' branch below and B4 the cancels', so both write the approval
        /// date and number area.
        /// </summary>
        public static byte[] selfCashApproval(JObject data) {
            data["divcode"] = "B3";
            return reqApproval(data);
        }

        public static byte[] CardCancel(JObject data)
        {
            data["divcode"] = "D4";
            return reqApproval(data);
        }

        public static byte[] CashCancel(JObject data)
        {
            data["divcode"] = "B2";
            return reqApproval(data);
        }

        public static byte[] SelfCashCancel(JObject data)
        {
            data["divcode"] = "B4";
            return reqApproval(data);
        }

        private static byte[] reqApproval(JObject payload)
        {
            // Every key must be present; a missing one gives null and ToString throws. amount must
            // also parse as an int for the tax step below.
            string divCode = payload["divcode"].ToString();
            string cashType = payload["cashtype"].ToString();
            string amount = payload["amount"].ToString();
            string apprDate = payload["appdate"].ToString();
            string apprNo = payload["appnum"].ToString();
            payload = null;

            int dataLeng = 0;

            byte[] sendData = new byte[1024];//buffer
            
            Encoding KSC5601 = Encoding.GetEncoding(51949);

            sendData[dataLeng++] = (byte)'\u0002';
            sendData[dataLeng++] = (byte)'\u0000';
            sendData[dataLeng++] = (byte)'\u006F';
            sendData[dataLeng++] = (byte)'\u0004';
            sendData[dataLeng++] = 253;
            
            byte[] charArr = KSC5601.GetBytes(divCode);
            for (int i = 0; i < charArr.Length; i++)
            {
                sendData[dataLeng++] = charArr[i];
            }
            charArr = null;

            sendData[dataLeng++] = (byte)0x20;
            // Together with the space above, 41 spaces follow the division code.
            for (int i = 0; i < 40; i++)
            {
                sendData[dataLeng++] = (byte)0x20;
            }

            charArr = KSC5601.GetBytes(cashType);
            for (int i = 0; i < charArr.Length; i++)
            {
                sendData[dataLeng++] = charArr[i];
            }
            charArr = null;

            //거절에는 승인일자번호 넣어줘야함.
            if (divCode == "D1" || divCode == "I1" || divCode == "B1" || divCode == "B3")
            {
                for (int i = 0; i < 6; i++)
                {
                    sendData[dataLeng++] = (byte)0x20;
                }
                for (int i = 0; i < 12; i++)
                {
                    sendData[dataLeng++] = (byte)0x20;
                }
            }
            else if (divCode == "D4" || divCode == "I4" || divCode == "B2" || divCode == "B4")
            {
                // The date is copied at its own length with no padding, while the number is padded
                // to 12. A value longer than its width is not cut, so later fields move right.
                var byteName = KSC5601.GetBytes(apprDate);
                for (int i = 0; i < byteName.Length; i++)
                {
                    sendData[dataLeng++] = byteName[i];
                }
                byteName = null;
                byteName = KSC5601.GetBytes(apprNo);
                for (int i = 0; i < byteName.Length; i++)
                {
                    sendData[dataLeng++] = byteName[i];
                }
                for (int i = 0; i < 12 - byteName.Length; i++)
                {
                    sendData[dataLeng++] = (byte)0x20;
                }
                byteName = null;
            }

            // 승인금액
            var ar = KSC5601.GetBytes(amount);
            // Left-justified in 8 bytes, e.g. "5000" gives four digits then four spaces.
            for (int i = 0; i < ar.Length; i++)
            {
                sendData[dataLeng++] = ar[i];
            }
            for (int i = 0; i < 8 - ar.Length; i++)
            {
                sendData[dataLeng++] = (byte)0x20;
            }
            ar = null;

            //부가세
            int t_Vat = int.Parse(amount) * 10 / 110;
            // Tax share of a tax-inclusive amount in int math: 11000 gives 110000 / 110 = 1000,
            // and 1000 gives 90 after truncation. amount * 10 leaves int range above 214748364.
            var br = KSC5601.GetBytes(t_Vat.ToString());
            // Eight '0' bytes come before the tax value, which is then left-justified in 8 more
            // bytes.
            for (int i = 0; i < 8; i++)
            {
                sendData[dataLeng++] = (byte)0x30;
            }
            for (int i = 0; i < br.Length; i++)
            {
                sendData[dataLeng++] = br[i];
            }
            for (int i = 0; i < 8-br.Length; i++)
            {
                sendData[dataLeng++] = (byte)0x20;
            }

            //봉사료는 없음.

            //단말기거래번호
            string posApproval = "";
            // Only card codes D1 and I1 carry a terminal transaction number; cash requests send 20
            // spaces.
            if (divCode == "D1" || divCode == "I1")
            {
                posApproval = getPosTransNum();
            }
            var posApprovalBytes = KSC5601.GetBytes(posApproval);
            for (int i = 0; i < posApprovalBytes.Length; i++)
            {
                sendData[dataLeng++] = posApprovalBytes[i];
            }
            for (int i = 0; i < 20 - posApprovalBytes.Length; i++)
            {
                sendData[dataLeng++] = (byte)0x20;
            }
            posApprovalBytes = null;            

            sendData[dataLeng++] = (byte)'\u0003';//etx

            //CRC 계산
            List<byte> crcPayload = new List<byte>();

            // As in CatInitialize, the CRC covers everything after STX up to and including ETX.
            for (int i = 1; i < dataLeng; i++)
            {
                crcPayload.Add(sendData[i]);
            }
            
            int[] crc = getCRC(crcPayload.ToArray(), crcPayload.ToArray().Length);

            sendData[dataLeng++] = (byte)crc[0];
            sendData[dataLeng++] = (byte)crc[1];

            Console.WriteLine("hicrc : {0},lowcrc :{1}",(byte)crc[0],(byte)crc[1]);

            crc = null;
            crcPayload = null;
            return sendData;
        }

        private static string getPosTransNum() {
            // The date twice without its '-', less the first two digits: at most 14 characters.
            return (getCUrrentDate() + getCUrrentDate())
            .Replace(":", "").Replace(":", "").Replace(":", "").Replace("-", "")
            .Replace("-", "").Replace("-", "").Substring(2);
        }

        private static String getCUrrentDate()
        {
            // Month and day are not zero-padded, so each copy is 6 to 8 characters and
            // getPosTransNum returns 10 to 14. For example, month 3 and day 5 append "35" to the
            // year.
            return DateTime.Now.Year + "-" + DateTime.Now.Month + "-" + DateTime.Now.Day;
        }


        /// <summary>
        /// Starts from 0xFFFF and feeds each byte low bit first, shifting right and XORing 0x8005
        /// when the low bits of crc and the byte differ. dataLeng must be at least 1, since the
        /// do-while reads payload[0] before testing it.
        /// </summary>
        protected static int[] getCRC(byte[] payload, int dataLeng)
        {
            int pwIndex = 0;            
            int nByte;
            int crc = 0xffff;
            int nPoly = 0x8005;
            
            do
            {
                nByte = (payload[pwIndex++]) & 0xff;
                for (int j = 0; j < 8; j++)
                {
                    if (((crc & 0x1) ^ (nByte & 0x1)) == 1)
                    {
                        crc = (crc >> 1) ^ nPoly;
                    }
                    else
                    {
                        crc >>= 1;
                    }
                    nByte >>= 1;
                }
                dataLeng--;
            } while (dataLeng > 0);
            // After inversion only the low 16 bits are used. The swap and masks return the low
            // byte first, so 0x1234 in those bits comes back as {0x34, 0x12}.
            crc = ~crc;
            
            nByte = crc;
            crc = (crc << 8) | (nByte >> 8) & 0xff;
            return new int[] { (crc& 0xFF00) >> 8, crc& 0x00FF};
        }
    }
}
