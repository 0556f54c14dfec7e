/*
 * Builds 22-byte command packets: three public methods pass fixed one-character port and opcode
 * strings, plus a value, to one private builder that frames them between 0x02 and 0x03.
 */
using System;

namespace SystemTrayApp
{
    public class CidInfo
    {
        public string name { get; set; }
        public string ver { get; set; }
    }

    public class CIDHelper
    {
        //공통 Proc.
        //페킷구성 == STX,PORT,OP_CODE,(DATA),ETX
        private static byte[] MakeOPCode(string port,string code,string value)
        {
            // 22 = start byte + port + opcode + 18 value bytes + end byte; value may be at most 18
            // characters, and port and code must be exactly one character each for Convert.ToChar.
            byte[] buf = new byte[22];
             int pos = 0;
            buf[pos++] = 0x02;
            buf[pos++] = (byte)Convert.ToChar(port);
            buf[pos++] = (byte)Convert.ToChar(code);

            for (int i = 0; i < value.Length; i++)
            {
                buf[pos++] = (byte)Convert.ToChar(value[i]);
            }
            for (int i = 0; i < 18 - value.Length; i++)
            {
                buf[pos++] = (byte)Convert.ToChar(' ');
            }
            buf[pos++] = 0x03;
            return buf;
        }

        public static byte[] GetVer()//버전 체크
        {
            return CIDHelper.MakeOPCode(" ", "P", " ");
        }

        public static byte[] OutgoingProc(string phonenum)//발신
        {
            return CIDHelper.MakeOPCode("1", "O", phonenum);
        }

        public static byte[] EndCall()//종료
        {
            return CIDHelper.MakeOPCode("1", "F", " ");
        }
        
    }
}
