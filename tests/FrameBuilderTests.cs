/*
 * Checks each terminal helper's frame builders byte for byte against frames worked out by hand,
 * all fed one payload: cash type 0, amount 11000, an approval date and number, and empty track2
 * and vat. KICC frames are compared as fixed-length buffers and KIS frames as FS-separated text.
 * The Smartro test print is checked through its own length fields and BCC, and CID frames through
 * their 18-byte padded value.
 */
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using SystemTrayApp;
using Xunit;

/// <summary>The public frame builders, against frames worked out by hand.</summary>
public class FrameBuilderTests
{
    private static byte[] Ascii(string s) => Encoding.ASCII.GetBytes(s);

    private static JObject Payload() => JObject.Parse(
        "{\"cashtype\":\"0\",\"amount\":\"11000\",\"appdate\":\"261213\",\"appnum\":\"12345678\",\"track2\":\"\",\"vat\":\"\"}");

    [Fact]
    public void KiccFramesCarryDivisionCodeFieldsVatEtxAndCrc()
    {
        Assert.Equal(new byte[] { 0x02, 0x00, 0x07, 0x04, 0xFD, 0x54, 0x4D, 0x03, 0x3F, 0xE8 }, Terminal.Trimmed(KiccHelper.CatInitialize()));

        // The payload's vat is empty, yet the frame expects 1000 beside the amount 11000, so the
        // builder fills it in from the amount. Amount and vat are left-aligned and space-padded to
        // 8 bytes, and the approval number to 12.
        byte[] expected = new byte[] { 0x02, 0x00, 0x6F, 0x04, 0xFD }
            .Concat(Ascii("D4" + new string(' ', 41) + "0" + "261213" + "12345678    " + "11000   " + "00000000" + "1000    " + new string(' ', 20) + "\u0003"))
            .Concat(new byte[] { 0xBA, 0xA9 }).ToArray();
        byte[] cancel = KiccHelper.CardCancel(Payload());
        Assert.Equal(expected, cancel.Take(expected.Length));
        // Any bytes that follow the CRC must be zero.
        Assert.All(cancel.Skip(expected.Length), b => Assert.Equal(0, b));

        // Approvals leave the 18 bytes of approval date and number blank.
        byte[] cash = KiccHelper.cashApproval(Payload());
        Assert.Equal(Ascii("B1" + new string(' ', 41) + "0" + new string(' ', 18) + "11000   "), cash.Skip(5).Take(70));

        Func<JObject, byte[]>[] builders = { KiccHelper.cardApproval, KiccHelper.cashApproval, KiccHelper.selfCashApproval,
            KiccHelper.CardCancel, KiccHelper.CashCancel, KiccHelper.SelfCashCancel };
        Assert.Equal(new[] { "D1", "B1", "B3", "D4", "B2", "B4" }, builders.Select(b => Encoding.ASCII.GetString(b(Payload()), 5, 2)));
        // Every frame keeps its fixed length: ETX at 111, whatever the division code.
        Assert.All(builders, b => Assert.Equal(0x03, b(Payload())[111]));
        // Offset 49 is 5 header bytes, plus 2 for the division code, 41 spaces and 1 for the cash
        // type. Cancels put the date and number there, where approvals leave blanks.
        Assert.Equal(Ascii("261213" + "12345678    "), KiccHelper.SelfCashCancel(Payload()).Skip(49).Take(18));
    }

    [Fact]
    public void KisFramesAreFsSeparatedWithLrcAfterEtx()
    {
        byte[] expected = Ascii("\u0002A0D1\u001c\u001c\u001c0\u001c11000\u001c1000\u001c0\u001c261213\u001c12345678" + new string('\u001c', 11) + "N\u0003\u0069");
        Assert.Equal(expected, Terminal.Trimmed(KisHelper.cardApproval(Payload())));

        JObject own = Payload();
        own["divcode"] = "SC";
        // Bytes 3 and 4 follow STX and "A0". The self-cash builders take their code from the
        // payload's divcode, here "SC".
        Assert.Equal(new[] { "CC", "D2", "CR", "SC", "SC" }, new[] { KisHelper.cashApproval(Payload()), KisHelper.CardCancel(Payload()),
            KisHelper.CashCancel(Payload()), KisHelper.selfCashApproval(own), KisHelper.SelfCashCancel(own) }.Select(f => Encoding.ASCII.GetString(f, 3, 2)));
        Assert.Equal(new byte[] { 0x10, 0x10, 0x10, 0x10, 0x10 }, KisHelper.CatInitialize());
    }

    [Fact]
    public void SmartroTestPrintCountsItsLengthAndEndsWithBcc()
    {
        byte[] frame = SmartroHelper.TestPrint();
        string head = Encoding.ASCII.GetString(frame, 0, 17);
        // The four digits after STX give the whole frame's length, and the four at offset 13 give
        // the data length. The frame is therefore 17 header bytes, the data, FS FS ETX and one BCC
        // byte.
        Assert.Equal(frame.Length, int.Parse(head.Substring(1, 4)));
        Assert.Equal("\u0002", head.Substring(0, 1));
        Assert.Equal("5301\u001cA1\u001c", head.Substring(5, 8));
        int dataLength = int.Parse(head.Substring(13, 4));
        Assert.Equal(new byte[] { 0x1C, 0x1C, 0x03 }, frame.Skip(17 + dataLength).Take(3));
        Assert.Equal(frame.Length, 17 + dataLength + 4);
        string data = Encoding.GetEncoding(51949).GetString(frame, 17, dataLength);
        Assert.Contains("출력일시 : " + DateTime.Now.ToString("yyyy-MM-dd"), data);
        byte bcc = 0;
        // The BCC is the XOR of every byte after STX up to and including ETX, with bit 0x20 set.
        foreach (byte b in frame.Skip(1).Take(frame.Length - 2)) bcc ^= b;
        Assert.Equal((byte)(bcc | 0x20), frame[frame.Length - 1]);
    }

    [Fact]
    public void CidFramesPadTheirValueToEighteenBytes()
    {
        Assert.Equal(Ascii("\u0002 P" + new string(' ', 18) + "\u0003"), CIDHelper.GetVer());
        // "01012345678" has 11 characters, so 7 spaces pad it to 18.
        Assert.Equal(Ascii("\u00021O01012345678       \u0003"), CIDHelper.OutgoingProc("01012345678"));
        Assert.Equal(Ascii("\u00021F" + new string(' ', 18) + "\u0003"), CIDHelper.EndCall());
    }
}
