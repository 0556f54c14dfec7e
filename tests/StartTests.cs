/*
 * Drives the running app through WebSocket pages to check that the connection label follows one
 * served page: a second page is closed while the first keeps working, and after the first is
 * disposed a new page is served again.
 */
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using Xunit;

[Collection("App")]
public class StartTests
{
    private readonly AppFixture app;

    public StartTests(AppFixture app) { this.app = app; }

    [Fact]
    public void OnePageFromLocalhostIsServedAndTheWindowShowsIt()
    {
        Page first = new Page();
        Assert.True(AppFixture.Until(() => app.Text("lbl_connect") == "POS 연결됨"));

        Page second = new Page(mustBeAccepted: false);
        Assert.True(AppFixture.Until(() => second.Socket.ReadyState == WebSocketState.Closed));

        first.Send("{\"requesttype\":\"cat_info\"}");
        Assert.Equal("cat_info", first.NextJson()["requesttype"].ToString());
        // After the second page was refused, the label must keep its connected text for the whole
        // 1000 ms wait.
        Assert.False(AppFixture.Until(() => app.Text("lbl_connect") != "POS 연결됨", 1000), "the refused page does not hide the served one");

        first.Dispose();
        Assert.True(AppFixture.Until(() => app.Text("lbl_connect") == "POS 연결 안됨"));

        using (Page next = new Page())
        {
            Assert.Equal("POS 연결됨", app.Text("lbl_connect"));
            next.Send("{\"requesttype\":\"cat_info\"}");
            Assert.Equal("cat_info", next.NextJson()["requesttype"].ToString());
        }
    }
}
