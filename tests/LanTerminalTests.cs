/*
 * Checks the program's card-terminal traffic over TCP, with Terminal listeners on loopback
 * addresses playing the terminal and a Page socket playing the web page. Each test points the
 * program at a VAN, interface and address through AppFixture.Settings, sends requests built by
 * Frame, and compares the bytes that reach the listener with Expected. It then writes the
 * terminal's answer back and reads what the page gets through Relayed. The frame helpers and the
 * requests table are public and static because the serial tests reuse them. The App collection
 * keeps xUnit from running these tests in parallel with the other classes that drive the same
 * fixture.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using SystemTrayApp;
using Xunit;

/// <summary>The card terminal over LAN, played by listeners on loopback addresses.</summary>
[Collection("App")]
public class LanTerminalTests
{
    /// <summary>
    /// Code page 51949 builds the EUC-KR bytes expected on the paths where a test passes toEucKr.
    /// </summary>
    private static readonly Encoding euckr = Encoding.GetEncoding(51949);
    /// <summary>
    /// Every test loops over these in order; the three spellings of cardApproval make each one
    /// reach the terminal. SerialDeviceTests appends kioskprint to this list.
    /// </summary>
    public static readonly string[] requests = { "cardApproval", "CardApproval", "cardapproval", "cashApproval", "selfCashApproval",
        "cardCancel", "cashCancel", "selfCashCancel", "initialize", "testprint", "print" };
    private readonly AppFixture app;

    public LanTerminalTests(AppFixture app) { this.app = app; }

    /// <summary>A frame with trailing zeros, as the page sends it; testprint carries Korean text.</summary>
    public static byte[] Frame(string type) =>
        Encoding.UTF8.GetBytes("\u0002" + (type == "testprint" ? "영수증 " : "") + type + "\u0003").Concat(new byte[8]).ToArray();

    /// <summary>
    /// Decodes the UTF-8 frame and re-encodes it as EUC-KR when asked, then passes it through
    /// Terminal.Trimmed. For testprint, the three Korean syllables take 9 bytes in UTF-8 but 6 in
    /// EUC-KR, so the re-encoded frame is 3 bytes shorter. The 8 trailing zeros decode to NUL
    /// characters and come back as zero bytes either way.
    /// </summary>
    public static byte[] Expected(string type, bool toEucKr) =>
        Terminal.Trimmed(toEucKr ? euckr.GetBytes(Encoding.UTF8.GetString(Frame(type))) : Frame(type));

    /// <summary>
    /// Fails the test unless the message comes from the CAT device, then returns the raw answer
    /// text found at response.data.
    /// </summary>
    public static string Relayed(JObject message)
    {
        Assert.Equal("CAT", (string)message["devicetype"]);
        return (string)message["response"]["data"];
    }

    [Fact]
    public void KisRequestsReachTheTerminalAndItsAnswerIsRelayed()
    {
        // The listener opened next on port 5000 at this address answers for the KIS terminal.
        AppFixture.Settings("KIS", "LAN", "127.0.0.1");
        using (Terminal terminal = new Terminal("127.0.0.1", 5000))
        using (Page page = new Page())
        {
            foreach (string type in requests)
            {
                page.Send(Page.Request(type, "kis", Frame(type)));
                // A new Accept on each round means the program opens a fresh connection for every
                // request.
                terminal.Accept();
                // For KIS over LAN, only testprint and print are expected in EUC-KR; every other
                // type arrives byte for byte as the page sent it.
                byte[] expected = Expected(type, type == "testprint" || type == "print");
                Assert.Equal(expected, terminal.Read(expected.Length));
                // Five ACK bytes come first, and the pause lets them go out on their own before
                // the real answer is written.
                terminal.Write(0x06, 0x06, 0x06, 0x06, 0x06);
                Thread.Sleep(200);
                terminal.Write(Encoding.ASCII.GetBytes("\u0002A0" + type + "\u0003"));
                // The STX…ETX answer after the ACKs must reach the page unchanged, framing bytes
                // included.
                Assert.Equal("\u0002A0" + type + "\u0003", Relayed(page.NextJson()));
                // Nothing more may be written back to the terminal after the answer has been
                // relayed.
                Assert.Empty(terminal.ReadToEnd());
                Thread.Sleep(100);
            }

            // This last request checks that an answer beginning with ACK, sent after the five
            // ACKs, is dropped.
            page.Send(Page.Request("cashApproval", "kis", Frame("cashApproval")));
            terminal.Accept().Read(Expected("cashApproval", false).Length);
            terminal.Write(0x06, 0x06, 0x06, 0x06, 0x06);
            Thread.Sleep(200);
            terminal.Write(0x06, 0x02, 0x03);
            // Waits up to 1500 ms; a message in that time fails the test.
            Assert.False(page.Received.TryTake(out _, 1500), "an answer starting with ACK is not relayed");
        }
    }

    [Fact]
    public void SmartroAnswersAreAckedAndRelayedByTheirKind()
    {
        AppFixture.Settings("SMARTRO", "LAN", "127.0.0.1");
        // The Smartro side answers each framed reply with three ACK bytes.
        byte[] acks = { 0x06, 0x06, 0x06 };
        // Builds STX "0030", the four-character code, FS "A1" FS, then ETX; for example,
        // Answer("0000") is 12 bytes.
        byte[] Answer(string code) => Encoding.ASCII.GetBytes("\u00020030" + code + "\u001cA1\u001c\u0003");
        using (Terminal terminal = new Terminal("127.0.0.1", 5501))
        using (Page page = new Page())
        {
            foreach (string type in requests)
            {
                page.Send(Page.Request(type, "smartro", Frame(type)));
                // No request type is re-encoded for Smartro, not even the print types.
                byte[] expected = Expected(type, false);
                Assert.Equal(expected, terminal.Accept().Read(expected.Length));
                if (type == "cardApproval")
                {
                    terminal.Write(Answer("0000"));
                    Assert.Equal(acks, terminal.Read(3));
                    Assert.Equal(Encoding.ASCII.GetString(Answer("0000")), Relayed(page.NextJson()));
                    terminal.Write(0x0C, 0x41);
                    Assert.Equal(acks, terminal.Read(3));
                    Assert.Equal("\u000cA", Relayed(page.NextJson()));
                }
                // The codes 9998 and 5302 get ACKs but are never sent on to the page.
                if (type == "cashApproval")
                {
                    terminal.Write(Answer("9998"));
                    Assert.Equal(acks, terminal.Read(3));
                    terminal.Write(Answer("5302"));
                    Assert.Equal(acks, terminal.Read(3));
                    Assert.False(page.Received.TryTake(out _, 1000), "9998 and 5302 are only acknowledged");
                }
                // For cardCancel, one NAK byte from the terminal reaches the page as three NAK
                // characters, and no 0x10 is written in that round.
                if (type == "cardCancel")
                {
                    terminal.Write(0x15);
                    Assert.Equal("\u0015\u0015\u0015", Relayed(page.NextJson()));
                }
                else
                {
                    // 0x10 ends the exchange for every other request type.
                    terminal.Write(0x10);
                }
                Assert.Empty(terminal.ReadToEnd());
            }

            // The terminal closes its side without 0x10: the program ends its loop and disconnects.
            page.Send(Page.Request("cardApproval", "smartro", Frame("cardApproval")));
            terminal.Accept().Read(Expected("cardApproval", false).Length);
            // Closes only the listener's side of the accepted connection; the listener itself
            // stays up.
            terminal.Client.Close();
            // Reflection reads the private static field client, then that object's private
            // instance field client, so renaming either field breaks this test at run time rather
            // than at compile time.
            object client = typeof(CatTcpConnectionMessageHandler).GetField("client", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.True(AppFixture.Until(() => typeof(LocalTcpClient).GetField("client", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client) == null));
        }
    }

    [Fact]
    public void KiccRequestsAreWrittenToTheTerminalAndTheConnectionClosed()
    {
        AppFixture.Settings("KICC", "LAN", "127.0.0.2");
        using (Terminal terminal = new Terminal("127.0.0.2", 13189))
        using (Page page = new Page())
        {
            foreach (string type in requests)
            {
                page.Send(Page.Request(type, "kicc", Frame(type)));
                // ReadToEnd returns only when the program ends the connection, so each request is
                // written on a connection of its own.
                Assert.Equal(Expected(type, type == "testprint" || type == "print"), terminal.Accept().ReadToEnd());
            }
        }

        AppFixture.Settings("KICC", "LAN", "127.0.0.3");
        using (Page page = new Page())
        {
            page.Send(Page.Request("cardApproval", "kicc", Frame("cardApproval")));
            Assert.Contains("데이터 전송에 실패", app.Dismiss());
        }
    }

    [Fact]
    public void KiccAnswersPushedToTheTcpServerReachThePage()
    {
        // The page's devicename is expected to be this saved CATNAME.
        SystemTrayApp.Properties.Settings.Default.CATNAME = "TS-132N";
        // First throws when the host has no IPv4 address; the program's TCP server is reached on
        // that address at port 13189.
        IPAddress host = Dns.GetHostAddresses(Dns.GetHostName()).First(a => a.AddressFamily == AddressFamily.InterNetwork);
        using (Page page = new Page())
        {
            foreach (string answer in new[] { "승인 0001 정상", "승인 0002" })
            {
                using (TcpClient terminal = new TcpClient())
                {
                    terminal.Connect(host, 13189);
                    // The five header bytes precede the answer text in code page 949; only the
                    // text is expected at response.data.
                    byte[] frame = new byte[] { 0x02, 0x00, 0x10, 0x04, 0xFD }.Concat(Encoding.GetEncoding(949).GetBytes(answer)).ToArray();
                    // In two parts, as the network may hand it over.
                    terminal.GetStream().Write(frame, 0, 7);
                    // The first write carries the five header bytes plus the first 2 text bytes,
                    // one whole syllable, and the rest follows 200 ms later.
                    Thread.Sleep(200);
                    terminal.GetStream().Write(frame, 7, frame.Length - 7);
                }
                JObject message = page.NextJson();
                Assert.Equal("TS-132N", (string)message["devicename"]);
                Assert.Equal(answer, Relayed(message));
            }
        }
    }

    [Fact]
    public void ConnectionTestSendsEachVansTestFrame()
    {
        AppFixture.Settings("KICC", "LAN", "127.0.0.2");
        using (Terminal kicc = new Terminal("127.0.0.2", 13189))
        {
            app.Click("btn_cattest");
            // The KICC connection test must send exactly these ten bytes and then close the
            // connection.
            Assert.Equal(new byte[] { 0x02, 0x00, 0x07, 0x04, 0xFD, 0x54, 0x4D, 0x03, 0x3F, 0xE8 }, kicc.Accept().ReadToEnd());
        }

        AppFixture.Settings("KIS", "LAN", "127.0.0.1");
        using (Terminal kis = new Terminal("127.0.0.1", 5000))
        {
            app.Click("btn_cattest");
            // Read(5) returns five bytes, so this passes only while KisHelper.CatInitialize() is
            // exactly five bytes long.
            Assert.Equal(KisHelper.CatInitialize(), kis.Accept().Read(5));
        }

        AppFixture.Settings("SMARTRO", "LAN", "127.0.0.1");
        using (Terminal smartro = new Terminal("127.0.0.1", 5501))
        {
            app.Click("btn_cattest");
            // Only bytes 5 to 12 of the 20 read are checked, namely "5301", FS, "A1", FS.
            byte[] frame = smartro.Accept().Read(20);
            Assert.Equal("5301\u001cA1\u001c", Encoding.ASCII.GetString(frame, 5, 8));
            // 0x10 ends the exchange, as in the Smartro answer test.
            smartro.Write(0x10);
        }
    }
}
