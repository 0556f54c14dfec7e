/*
 * Checks the program's serial paths, each played on a SerialDevice pseudo-terminal pair:
 * sendToSerial to a registered device, LKPrint to the Sewoo printer row, the CAT terminal over
 * serial, the connection test and caller ID. After writing on a device, a test calls
 * SerialDevice.Deliver with the program object that owns the port so the program handles the
 * bytes. Tests that change the CAT or CID settings first set PortManager.catSerial or
 * PortManager.CIDSerial to null, then read the object the program puts there. Hardware rows added
 * to the table are removed at the end of each test.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using SystemTrayApp;
using Xunit;

/// <summary>Devices on serial ports, played on pseudo-terminal pairs.</summary>
[Collection("App")]
public class SerialDeviceTests
{
    /// <summary>
    /// Encoding for EUC-KR, the form text is expected to take on the serial line.
    /// </summary>
    private static readonly Encoding euckr = Encoding.GetEncoding(51949);
    private readonly AppFixture app;

    public SerialDeviceTests(AppFixture app) { this.app = app; }

    /// <summary>
    /// persistent is sent as the string from bool.ToString; for example, SendToSerial(port, "A\n",
    /// true) gives "persistent":"True" and "data":[65,10].
    /// </summary>
    private static string SendToSerial(string com, string text, bool persistent) =>
        "{\"requesttype\":\"sendToSerial\",\"com\":\"" + com + "\",\"persistent\":\"" + persistent + "\",\"data\":[" + string.Join(",", Encoding.UTF8.GetBytes(text)) + "]}";

    [Fact]
    public void SendToSerialWritesToTheRegisteredDeviceAndRelaysItsAnswer()
    {
        DatabaseHandler db = new DatabaseHandler();
        using (SerialDevice device = new SerialDevice())
        using (Page page = new Page())
        {
            db.AddHardware(10, "EPSON Printer", device.Port, 9600);
            page.Send(SendToSerial(device.Port, "안녕\n", false));
            // "안녕\n" is two syllables of 2 EUC-KR bytes each plus the newline, 5 bytes in all.
            Assert.Equal(euckr.GetBytes("안녕\n"), device.Read(5));
            Hardware printer = Hardware.GetHardware(device.Port);
            // A non-persistent send must leave the Hardware object's port closed afterwards.
            Assert.True(AppFixture.Until(() => !SerialDevice.PortOf(printer).IsOpen), "not persistent: the port is closed");

            page.Send(SendToSerial(device.Port, "A\n", true));
            page.Send(SendToSerial(device.Port, "B\n", true));
            // Two persistent sends arrive back to back on the same open port.
            Assert.Equal(Encoding.ASCII.GetBytes("A\nB\n"), device.Read(4));
            // GetHardware must return the same object for the port, which is why its port is still
            // open.
            Assert.Same(printer, Hardware.GetHardware(device.Port));
            Assert.True(SerialDevice.PortOf(printer).IsOpen);

            Hardware other = Hardware.Deserialize(new[] { "EPSON Printer", device.Port, "9600" });
            // A second Hardware built from a row's strings can open the same device while the
            // first still holds it.
            Assert.True(other.OpenPort());
            other.sendData(Encoding.ASCII.GetBytes("C\n"));
            Assert.Equal(Encoding.ASCII.GetBytes("C\n"), device.Read(2));

            byte[] sent = euckr.GetBytes("확인 OK\r\n");
            device.Write(sent);
            // The bytes are delivered to the registered printer object, not to the second one.
            SerialDevice.Deliver(printer, sent.Length);
            JObject answer = page.NextJson();
            // The key is read exactly as spelled, "reqeuesttype", and data carries the received
            // bytes in Base64.
            Assert.Equal("ReceiveFromSerial", (string)answer["reqeuesttype"]);
            Assert.Equal(device.Port, (string)answer["com"]);
            Assert.Equal(sent, Convert.FromBase64String((string)answer["data"]));
            Assert.True(printer.ClosePort(), "closing an open port reports success");
            db.RemoveHardware(device.Port);
        }
    }

    [Fact]
    public void LKPrintPrintsEachLineOnTheSewooPrinterThenCuts()
    {
        DatabaseHandler db = new DatabaseHandler();
        // Each item gives text, align, font and size; the two items differ in all three so that
        // the byte mapping is checked.
        string job = "{\"requesttype\":\"LKPrint\",\"data\":[{\"text\":\"주문서\\n\",\"align\":1,\"font\":0,\"size\":17},{\"text\":\"김치찌개 1\\n\",\"align\":0,\"font\":8,\"size\":0}]}";
        using (SerialDevice printer = new SerialDevice())
        using (Page page = new Page())
        {
            db.AddHardware(11, "Sewoo Printer", printer.Port, 9600);
            page.Send(job);
            // One 0x1B 0x40 opens the job; each item then sends 0x1B 0x61 with align, 0x1B 0x21
            // with font and 0x1D 0x21 with size, then its EUC-KR text; 0x1D 0x56 0x42 0x00 closes
            // the job.
            byte[] expected = new byte[] { 0x1B, 0x40, 0x1B, 0x61, 1, 0x1B, 0x21, 0, 0x1D, 0x21, 17 }.Concat(euckr.GetBytes("주문서\n"))
                .Concat(new byte[] { 0x1B, 0x61, 0, 0x1B, 0x21, 8, 0x1D, 0x21, 0 }).Concat(euckr.GetBytes("김치찌개 1\n"))
                .Concat(new byte[] { 0x1D, 0x56, 0x42, 0x00 }).ToArray();
            Assert.Equal(expected, printer.Read(expected.Length));

            db.RemoveHardware(printer.Port);
            page.Send(job);
            // Quiet waits one second and then requires no bytes to be waiting on the device.
            Assert.True(printer.Quiet(), "no Sewoo Printer row: nothing is printed");
        }
    }

    [Fact]
    public void CatOverSerialWritesEveryRequestAndRelaysKiccAndKisAnswers()
    {
        // kioskprint is sent over serial in addition to the LAN request list.
        string[] requests = LanTerminalTests.requests.Concat(new[] { "kioskprint" }).ToArray();
        using (SerialDevice terminal = new SerialDevice())
        {
            AppFixture.Settings("KICC", "Serial", "", terminal.Port, 38400);
            PortManager.catSerial = null;
            using (Page page = new Page())
            {
                foreach (string type in requests)
                {
                    // Every request is written to the same open port, and the test reads no answer
                    // between them.
                    page.Send(Page.Request(type, "kicc", LanTerminalTests.Frame(type)));
                    // KICC over serial re-encodes only testprint; print arrives as UTF-8, unlike
                    // KICC over LAN.
                    byte[] expected = LanTerminalTests.Expected(type, type == "testprint");
                    Assert.Equal(expected, terminal.Read(expected.Length));
                }
                // The main window's CAT port label must show the open state.
                Assert.True(AppFixture.Until(() => app.Text("lbl_catport") == "CAT 포트 : 열림"));
                // ACK, then a five-byte header, EUC-KR text and ETX; only the text is expected to
                // reach the page.
                byte[] answer = new byte[] { 0x06, 0x02, 0x00, 0x10, 0x04, 0xFD }.Concat(euckr.GetBytes("승인 0001")).Concat(new byte[] { 0x03 }).ToArray();
                terminal.Write(answer);
                SerialDevice.Deliver(PortManager.catSerial, answer.Length);
                Assert.Equal("승인 0001", LanTerminalTests.Relayed(page.NextJson()));
            }

            AppFixture.Settings("KIS", "Serial", "", terminal.Port, 9600);
            PortManager.catSerial = null;
            using (Page page = new Page())
            {
                page.Send(Page.Request("cardApproval", "kis", LanTerminalTests.Frame("cardApproval")));
                terminal.Read(LanTerminalTests.Expected("cardApproval", false).Length);
                // STX, "A0D1", FS "0000" FS, ETX, then one more byte.
                byte[] answer = Encoding.ASCII.GetBytes("\u0002A0D1\u001c0000\u001c\u0003\u0064");
                terminal.Write(answer);
                SerialDevice.Deliver(PortManager.catSerial, answer.Length);
                // The page gets STX and "D1…" without "A0", ETX or the byte after ETX.
                Assert.Equal("\u0002D1\u001c0000\u001c", LanTerminalTests.Relayed(page.NextJson()));
                // After a KIS answer, the program's CAT port closes and the label switches to the
                // closed state.
                Assert.True(AppFixture.Until(() => !PortManager.catSerial.isOpen));
                Assert.True(AppFixture.Until(() => app.Text("lbl_catport") == "CAT 포트 : 닫힘"));

                page.Send(Page.Request("cashApproval", "kis", LanTerminalTests.Frame("cashApproval")));
                terminal.Read(LanTerminalTests.Expected("cashApproval", false).Length);
                terminal.Write(new byte[] { 0x04 });
                SerialDevice.Deliver(PortManager.catSerial, 1);
                // One EOT byte from the terminal reaches the page as five EOT characters.
                Assert.Equal("\u0004\u0004\u0004\u0004\u0004", LanTerminalTests.Relayed(page.NextJson()));
            }
        }
    }

    [Fact]
    public void ConnectionTestOverSerialSendsTheInitializeFrameAndCloses()
    {
        using (SerialDevice terminal = new SerialDevice())
        {
            foreach (string van in new[] { "KICC", "KIS" })
            {
                AppFixture.Settings(van, "Serial", "", terminal.Port, 9600);
                PortManager.catSerial = null;
                app.Click("btn_cattest");
                // The initialize frame is compared after Terminal.Trimmed, the same trimming used
                // for page requests.
                byte[] expected = Terminal.Trimmed(van == "KICC" ? KiccHelper.CatInitialize() : KisHelper.CatInitialize());
                Assert.Equal(expected, terminal.Read(expected.Length));
                // The connection test leaves the CAT port closed after writing.
                Assert.False(PortManager.catSerial.isOpen);
            }
            // No CAT port saved: there is nothing to open, and the click fails no more.
            AppFixture.Settings("KICC", "Serial", "", "", 9600);
            PortManager.catSerial = null;
            app.Click("btn_cattest");
            // The click still assigns PortManager.catSerial, since reading isOpen here would
            // otherwise throw.
            Assert.False(PortManager.catSerial.isOpen);
        }
    }

    /// <summary>
    /// Pads the body to 20 characters between STX and ETX, always 22 bytes; for example, Cid("1S")
    /// is STX, "1S", 18 spaces, ETX.
    /// </summary>
    private static byte[] Cid(string body) => Encoding.ASCII.GetBytes("\u0002" + body.PadRight(20) + "\u0003");

    [Fact]
    public void CallerIdDialsAndRelaysIncomingFrames()
    {
        using (SerialDevice box = new SerialDevice())
        {
            AppFixture.Settings("KICC", "LAN", "127.0.0.2");
            PortManager.CIDSerial = null;
            CidSettingcs window = app.Open<CidSettingcs>("btn_cidsetting");
            // The combo box and button are touched on the UI thread; clicking connect opens the
            // box's port.
            app.OnUi(() =>
            {
                AppFixture.Control<ComboBox>(window, "CID_comlist").SelectedItem = box.Port;
                AppFixture.Control<Button>(window, "connectbtn").PerformClick();
                return 0;
            });
            // Connecting first sends the GetVer frame, 22 bytes.
            Assert.Equal(CIDHelper.GetVer(), box.Read(22));

            using (Page page = new Page())
            {
                page.Send("{\"requesttype\":\"call\",\"data\":\"01012345678\"}");
                // A call request dials by writing the OutgoingProc frame for the number.
                Assert.Equal(CIDHelper.OutgoingProc("01012345678"), box.Read(22));

                (string frame, string channel, string opcode, string value)[] incoming = {
                    ("1I021234567", "1", "0", "02-123-4567"), ("1I0212345678", "1", "0", "02-1234-5678"),
                    ("1I0311234567", "1", "0", "031-123-4567"), ("1I03112345678", "1", "0", "031-1234-5678"),
                    ("1I15881234", "1", "1", "1588-1234"), ("1IP", "1", "P", "발신번호표시금지"),
                    ("1IC", "1", "C", "공중전화"), ("1IO", "1", "O", "발신번호수집불가"),
                    ("1K", "", "K", "자동다이얼이 완료되었습니다. 수화기를 들어주세요."), ("1S", "", "S", "사용중"), ("1E", "", "E", "휴지중") };
                // Each tuple pairs a frame body with the channel, opcode and value the page must
                // get; for example, "1I021234567" must arrive as "02-123-4567" on channel 1 with
                // opcode 0, and K, S and E frames carry an empty channel.
                foreach (var call in incoming)
                {
                    box.Write(Cid(call.frame));
                    SerialDevice.Deliver(PortManager.CIDSerial, 22);
                    JObject message = page.NextJson();
                    Assert.Equal("CID", (string)message["devicetype"]);
                    Assert.Equal((call.channel, call.opcode, call.value),
                        ((string)message["response"]["channel"], (string)message["response"]["Opcode"], (string)message["response"]["value"]));
                }

                // A frame with P in its second place carries the box's name and version.
                box.Write(Cid(" P      CID-200A1.5"));
                SerialDevice.Deliver(PortManager.CIDSerial, 22);
                // The label must show name and version as "CID-200A / 1.5", and the name is saved
                // to CIDNAME.
                Assert.True(AppFixture.Until(() => app.Text("lbl_cidinfo").Contains("CID-200A / 1.5")), app.Text("lbl_cidinfo"));
                Assert.Equal("CID-200A", SystemTrayApp.Properties.Settings.Default.CIDNAME);
                Assert.False(page.Received.TryTake(out _, 500), "the P info frame is kept, not relayed");
            }
        }
    }
}
