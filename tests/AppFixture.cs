using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using SystemTrayApp;
using WebSocketSharp;
using Xunit;

/// <summary>
/// The program as Program.Main starts it: Form1 run on an STA thread, once for all tests, since
/// its servers hold fixed ports.
/// </summary>
public class AppFixture
{
    public Form1 Form;

    public AppFixture()
    {
        Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "trayapp-" + Guid.NewGuid())).FullName);
        ManualResetEventSlim loaded = new ManualResetEventSlim();
        Thread ui = new Thread(() =>
        {
            Form = new Form1();
            Form.Load += (s, e) => loaded.Set();
            Application.Run(Form);
        });
        ui.SetApartmentState(ApartmentState.STA);
        ui.IsBackground = true;
        ui.Start();
        Assert.True(loaded.Wait(30000), "Form1 did not load");
    }

    public T OnUi<T>(Func<T> f) => (T)Form.Invoke(f);

    public static T Control<T>(Form window, string name) where T : Control => (T)window.Controls.Find(name, true)[0];

    /// <summary>Clicks one of the main window's buttons, as the user would.</summary>
    public void Click(string button) =>
        OnUi(() => { Form.Show(); Control<Button>(Form, button).PerformClick(); return 0; });

    /// <summary>Clicks the main window's button that opens a window, and returns that window.</summary>
    public T Open<T>(string button) where T : Form
    {
        Click(button);
        return OnUi(() => Application.OpenForms.OfType<T>().Last());
    }

    public string Text(string control) => OnUi(() => Control<Control>(Form, control).Text);

    /// <summary>Waits for a message box, shown on any thread, closes it and returns its text.</summary>
    public string Dismiss()
    {
        Form box = null;
        Assert.True(Until(() => (box = OnUi(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.Contains("MessageBox")))) != null), "no message box");
        string text = OnUi(() => (string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box));
        box.Invoke(new Action(box.Close));
        Thread.Sleep(200);
        return text;
    }

    public static void Settings(string van, string catInterface, string ip = "", string com = "", int baud = 0)
    {
        SystemTrayApp.Properties.Settings.Default.VAN = van;
        SystemTrayApp.Properties.Settings.Default.catInterface = catInterface;
        SystemTrayApp.Properties.Settings.Default.CAT_IP = ip;
        SystemTrayApp.Properties.Settings.Default.CAT_COM = com;
        SystemTrayApp.Properties.Settings.Default.CAT_Baud = baud;
    }

    public static DatabaseHandler EmptyHardwareTable()
    {
        DatabaseHandler db = new DatabaseHandler();
        foreach (System.Data.DataRow row in db.SelectHardware().Tables[0].Rows)
            db.RemoveHardware(row["hd_comport"].ToString());
        return db;
    }

    public static bool Until(Func<bool> condition, int ms = 5000)
    {
        for (int waited = 0; waited < ms; waited += 50)
        {
            if (condition()) return true;
            Thread.Sleep(50);
        }
        return condition();
    }
}

[CollectionDefinition("App")]
public class AppCollection : ICollectionFixture<AppFixture> { }

/// <summary>The POS page: a WebSocket client from 127.0.0.1 that keeps what the program sends.</summary>
public class Page : IDisposable
{
    public readonly WebSocket Socket = new WebSocket("ws://127.0.0.1:49999");
    public readonly BlockingCollection<string> Received = new BlockingCollection<string>();

    public Page(bool mustBeAccepted = true)
    {
        Socket.Log.Output = (d, f) => { };
        Socket.OnMessage += (s, e) => Received.Add(e.Data);
        // The server takes a moment to free its one slot after the last page left.
        for (int attempt = 0; attempt < 20; attempt++)
        {
            Socket.Connect();
            Thread.Sleep(300);
            if (Socket.ReadyState == WebSocketState.Open || !mustBeAccepted) return;
        }
        throw new Exception("the program kept refusing the page");
    }

    public void Send(string json) => Socket.Send(json);

    public static string Request(string type, string van, byte[] data) =>
        "{\"requesttype\":\"" + type + "\",\"van\":\"" + van + "\",\"data\":[" + string.Join(",", data) + "]}";

    public string Next(int ms = 5000)
    {
        Assert.True(Received.TryTake(out string message, ms), "nothing came back");
        return message;
    }

    public JObject NextJson(int ms = 5000) => JObject.Parse(Next(ms));

    public void Dispose()
    {
        Socket.Close();
        Thread.Sleep(200);
    }
}
