/*
 * Checks the page requests that need neither a card terminal nor a serial device: cat_info,
 * available_portlist, the kitchen print types, request, openPreference and malformed requests.
 * Each test opens a Page, sends JSON text and reads the reply with NextJson or Next. A Terminal
 * listener on a port the OS picks plays the kitchen printer, and an HttpListener on localhost:80
 * plays the payment agent. Some tests change the saved settings or the hardware table first and
 * undo the table rows at the end.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SystemTrayApp;
using Xunit;

/// <summary>The page's requests that need no card terminal or serial device.</summary>
[Collection("App")]
public class PageRequestTests
{
    private readonly AppFixture app;

    public PageRequestTests(AppFixture app) { this.app = app; }

    /// <summary>
    /// Writes bytes as a JSON array of unsigned numbers, for example {1, 234} becomes "[1,234]".
    /// </summary>
    private static string Bytes(byte[] data) => "[" + string.Join(",", data) + "]";

    [Fact]
    public void CatInfoAnswersWithTheSavedSettings()
    {
        using (Page page = new Page())
        {
            // Settings are written after the page connects; cat_info must reflect them at the time
            // of the request.
            AppFixture.Settings("KIS", "LAN", "127.0.0.5");
            SystemTrayApp.Properties.Settings.Default.CATNAME = "KIS-7430";
            page.Send("{\"requesttype\":\"cat_info\"}");
            JObject info = page.NextJson();
            // With this shorter Settings call, the reply carries an empty serial port and a baud
            // of 0.
            Assert.Equal(("KIS", "LAN", "127.0.0.5", "", 0, "KIS-7430"),
                ((string)info["van"], (string)info["cat_interface"], (string)info["cat_ip"], (string)info["cat_serial"], (int)info["cat_baud"], (string)info["device"]));

            AppFixture.Settings("KICC", "Serial", "", "/dev/ttyUSB3", 38400);
            SystemTrayApp.Properties.Settings.Default.CATNAME = "TS-132N";
            page.Send("{\"requesttype\":\"cat_info\"}");
            info = page.NextJson();
            // The reply also echoes requesttype.
            Assert.Equal(("KICC", "Serial", "", "/dev/ttyUSB3", 38400, "TS-132N", "cat_info"),
                ((string)info["van"], (string)info["cat_interface"], (string)info["cat_ip"], (string)info["cat_serial"], (int)info["cat_baud"], (string)info["device"], (string)info["requesttype"]));
        }
    }

    [Fact]
    public void AvailablePortListNamesEveryRegisteredDevice()
    {
        // With an empty table, the reply is an empty JSON object.
        DatabaseHandler db = AppFixture.EmptyHardwareTable();
        using (Page page = new Page())
        {
            page.Send("{\"requesttype\":\"available_portlist\"}");
            Assert.Empty(page.NextJson());

            db.AddHardware(0, "EPSON Printer", "/dev/ttyUSB5", 9600);
            db.AddHardware(1, "Sewoo Printer", "/dev/ttyUSB6", 115200);
            page.Send("{\"requesttype\":\"available_portlist\"}");
            JObject list = page.NextJson();
            // The reply maps each port to its device name, one key per registered row.
            Assert.Equal(2, list.Count);
            Assert.Equal("EPSON Printer", (string)list["/dev/ttyUSB5"]);
            Assert.Equal("Sewoo Printer", (string)list["/dev/ttyUSB6"]);
        }
        // The rows are removed so that later tests reading the table see only what they add.
        db.RemoveHardware("/dev/ttyUSB5");
        db.RemoveHardware("/dev/ttyUSB6");
    }

    [Fact]
    public void KitchenPrintSendsTheTextAsEucKrToThePrinter()
    {
        byte[] text = Encoding.UTF8.GetBytes("주문 2건\n");
        byte[] expected = Encoding.GetEncoding(51949).GetBytes("주문 2건\n");
        // Port 0 lets the OS choose a free port; printer.Port reads the chosen number back.
        using (Terminal printer = new Terminal("127.0.0.1", 0))
        using (Page page = new Page())
        {
            int port = printer.Port;
            page.Send("{\"requesttype\":\"kitchenPrint\",\"ip\":\"\",\"port\":" + port + ",\"data\":" + Bytes(text) + "}");
            // With an empty ip, nothing may connect to the printer within 1500 ms.
            Assert.False(printer.TryAccept(1500), "an empty ip must send nothing");

            // The three zero bytes appended here are absent from expected, so trailing zeros must
            // not reach the printer.
            page.Send("{\"requesttype\":\"kitchenPrint\",\"ip\":\"127.0.0.1\",\"port\":" + port + ",\"data\":" + Bytes(text.Concat(new byte[] { 0, 0, 0 }).ToArray()) + "}");
            Assert.Equal(expected, printer.Accept().ReadToEnd());

            // KioskKitchenPrint must produce the same EUC-KR bytes as kitchenPrint.
            page.Send("{\"requesttype\":\"KioskKitchenPrint\",\"ip\":\"127.0.0.1\",\"port\":" + port + ",\"data\":" + Bytes(text) + "}");
            Assert.Equal(expected, printer.Accept().ReadToEnd());
        }
    }

    [Fact]
    public void RequestIsRelayedToThePaymentAgentOnlyForKiccOverHttp()
    {
        // The VAN is KICC and the interface is http, and no agent listens yet, so the first
        // request must fail.
        AppFixture.Settings("KICC", "http");
        using (Page page = new Page())
        {
            page.Send("{\"requesttype\":\"request\",\"van\":\"kicc\",\"data\":\"REQ=D1&AMOUNT=1004\"}");
            // Waits up to 15 s for the refusal.
            string refused = page.Next(15000);
            Assert.StartsWith("kiccError(", refused);
            Assert.EndsWith(")", refused);
            // Strips the 10-character "kiccError(" prefix and the closing parenthesis; for
            // "kiccError({})", length 13, Substring(10, 2) gives "{}".
            JObject error = JObject.Parse(refused.Substring(10, refused.Length - 11));
            Assert.Equal(("true", "Connection Refused"), ((string)error["error"], (string)error["reason"]));

            HttpListener agent = new HttpListener();
            agent.Prefixes.Add("http://localhost:80/");
            agent.Start();
            try
            {
                // The context is requested before the send so that the agent is already waiting
                // when the program calls.
                Task<HttpListenerContext> call = agent.GetContextAsync();
                page.Send("{\"requesttype\":\"request\",\"van\":\"kicc\",\"data\":\"REQ=D1&AMOUNT=1004\"}");
                Assert.True(call.Wait(5000));
                // The page's data string must arrive as the query string, with only "?" added in
                // front.
                Assert.Equal("?REQ=D1&AMOUNT=1004", call.Result.Request.Url.Query);
                byte[] body = Encoding.UTF8.GetBytes("kiccCallback({\"result\":\"0000\"})");
                call.Result.Response.OutputStream.Write(body, 0, body.Length);
                call.Result.Response.Close();
                // The agent's reply body reaches the page as plain text, byte for byte.
                Assert.Equal("kiccCallback({\"result\":\"0000\"})", page.Next());

                call = agent.GetContextAsync();
                // A kis request and a kicc request after switching to LAN must both leave the
                // pending call unanswered.
                page.Send("{\"requesttype\":\"request\",\"van\":\"kis\",\"data\":\"REQ=D1\"}");
                AppFixture.Settings("KICC", "LAN");
                page.Send("{\"requesttype\":\"request\",\"van\":\"kicc\",\"data\":\"REQ=D1\"}");
                Assert.False(call.Wait(1500), "only kicc over http goes to the agent");
            }
            finally { agent.Close(); }
        }
    }

    [Fact]
    public void OpenPreferenceBringsTheWindowUp()
    {
        // The form is hidden on the UI thread so that the request has a visible change to make.
        app.OnUi(() => { app.Form.Hide(); return 0; });
        using (Page page = new Page())
        {
            page.Send("{\"requesttype\":\"openPreference\"}");
            // Until polls, and each check reads Visible on the UI thread.
            Assert.True(AppFixture.Until(() => app.OnUi(() => app.Form.Visible)));
        }
    }

    [Fact]
    public void AnEmptyRequestTypeDropsThePageFromTheServersList()
    {
        using (Page first = new Page())
        {
            first.Send("{\"requesttype\":\"\"}");
            // OnError took the page out of the list, so the slot is free for another page.
            using (Page second = new Page())
            {
                Assert.Equal(WebSocketSharp.WebSocketState.Open, second.Socket.ReadyState);
            }
        }

        using (Page page = new Page())
        {
            // No requesttype at all: the error is shown, and the program goes on serving the page.
            page.Send("{\"van\":\"kis\"}");
            // The error shown for a request with no requesttype names MessageHandler.
            Assert.Contains("MessageHandler", app.Dismiss());
            page.Send("{\"requesttype\":\"cat_info\"}");
            Assert.Equal("cat_info", (string)page.NextJson()["requesttype"]);
        }
    }

    [Fact]
    public void APageFromAnotherAddressIsClosed()
    {
        using (TcpClient other = new TcpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0)))
        {
            other.Connect(IPAddress.Loopback, 49999);
            byte[] upgrade = Encoding.ASCII.GetBytes("GET / HTTP/1.1\r\nHost: 127.0.0.1:49999\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n" +
                "Sec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\nSec-WebSocket-Version: 13\r\n\r\n");
            NetworkStream stream = other.GetStream();
            stream.Write(upgrade, 0, upgrade.Length);
            // A 10-second timeout makes a server that never closes fail the test with an exception
            // instead of hanging it.
            stream.ReadTimeout = 10000;
            byte[] buffer = new byte[1024];
            int n;
            // Reads until Read returns 0, meaning the program has closed the connection.
            while ((n = stream.Read(buffer, 0, buffer.Length)) > 0) { }
            Assert.Equal(0, n);
        }
    }
}
