using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using SystemTrayApp;
using Xunit;

/// <summary>TcpBridge, which the program does not start: a local TCP client's request goes to the
/// page server, and the answer comes back on the same connection.</summary>
[Collection("App")]
public class BridgeTests
{
    private readonly AppFixture app;

    public BridgeTests(AppFixture app) { this.app = app; }

    [Fact]
    public void EachClientInTurnGetsItsAnswerOnce()
    {
        // The bridge's WebSocket client takes the one page slot.
        Assert.True(AppFixture.Until(() => app.Text("lbl_connect") == "POS 연결 안됨"));
        TcpBridge bridge = new TcpBridge();
        bridge.Start();
        try
        {
            foreach (int turn in new[] { 1, 2 })
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect("127.0.0.1", 50000);
                    byte[] request = Encoding.UTF8.GetBytes("{\"requesttype\":\"cat_info\"}");
                    client.GetStream().Write(request, 0, request.Length);
                    client.ReceiveTimeout = 3000;
                    MemoryStream answers = new MemoryStream();
                    byte[] buffer = new byte[4096];
                    try
                    {
                        int n;
                        while ((n = client.GetStream().Read(buffer, 0, buffer.Length)) > 0) answers.Write(buffer, 0, n);
                    }
                    catch (IOException) { }
                    string text = Encoding.UTF8.GetString(answers.ToArray());
                    Assert.True(1 == text.Split(new[] { "\"requesttype\": \"cat_info\"" }, StringSplitOptions.None).Length - 1, "client " + turn + " got: " + text);
                }
            }
        }
        finally { bridge.Stop(); }
    }
}
