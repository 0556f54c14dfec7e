/*
 * Drives the settings windows opened from the main window's buttons, CatSettings, CidSettingcs,
 * HardwareSetting and printerSettings, through their named controls on the UI thread with
 * app.OnUi. Each test then checks Settings.Default, the main window's labels or the hardware
 * table. Saves that the windows refuse show a message box, which ClickAndDismiss closes and
 * returns as text. Controls are found by their field names through Control, so renaming a control
 * breaks these tests at run time.
 */
using System;
using System.Data;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SystemTrayApp;
using Xunit;
using Settings = SystemTrayApp.Properties.Settings;
using static AppFixture;

/// <summary>The settings windows, opened from the main window and driven through their controls.</summary>
[Collection("App")]
public class SettingsWindowTests
{
    private readonly AppFixture app;

    public SettingsWindowTests(AppFixture app) { this.app = app; }

    /// <summary>Clicks a button whose refusal shows a message box, and closes that box.</summary>
    private string ClickAndDismiss(Button button)
    {
        // BeginInvoke does not wait for the click, so this thread reaches Dismiss while the
        // click's modal message box is still open; a waiting call such as Control.Invoke would not
        // return until the box closed.
        app.Form.BeginInvoke(new Action(button.PerformClick));
        return app.Dismiss();
    }

    private static void Save(string van, string catInterface, string ip, string com, int baud, string device)
    {
        // The fields are set and then persisted, so a window opened next loads these values.
        AppFixture.Settings(van, catInterface, ip, com, baud);
        Settings.Default.CATNAME = device;
        Settings.Default.Save();
    }

    [Fact]
    public void CatSettingsOpenWithTheSavedDeviceAndSaveWhatIsChosen()
    {
        foreach (var (van, device) in new[] { ("KICC", "TS-167"), ("SMARTRO", "SMT-T263"), ("KIS", "KIS-3410") })
        {
            // The CAT settings are saved as LAN with an empty COM port and a baud of -1.
            Save(van, "LAN", "127.0.0.9", "", -1, device);
            CatSettings window = app.Open<CatSettings>("btn_catsetting");
            app.OnUi(() =>
            {
                // The window must open on the TCP radio button and show the saved address and
                // device.
                Assert.True(Control<RadioButton>(window, "cat_tcp").Checked);
                Assert.Equal("127.0.0.9", Control<TextBox>(window, "ip_field").Text);
                Assert.Equal(device, Control<ComboBox>(window, "device_combox").SelectedItem);
                Control<Button>(window, "savebtn").PerformClick();
                return 0;
            });
            // Saving without changes keeps both the VAN and the device.
            Assert.Equal((van, device), (Settings.Default.VAN, Settings.Default.CATNAME));
        }

        // Each device picks its VAN; the KIS, KICC and SMARTRO devices each appear here with the
        // VAN they must save.
        foreach (var (device, van) in new[] { ("KIS-7430", "KIS"), ("KIS-3410", "KIS"), ("TS-132N", "KICC"), ("TS-167", "KICC"), ("SMT-T263", "SMARTRO") })
        {
            CatSettings window = app.Open<CatSettings>("btn_catsetting");
            app.OnUi(() =>
            {
                Control<ComboBox>(window, "device_combox").SelectedItem = device;
                Control<TextBox>(window, "ip_field").Text = "127.0.0.7";
                Control<Button>(window, "savebtn").PerformClick();
                return 0;
            });
            // Saving a device on LAN clears the serial fields to "" and -1.
            Assert.Equal((van, "LAN", "127.0.0.7", "", -1, device), (Settings.Default.VAN, Settings.Default.catInterface,
                Settings.Default.CAT_IP, Settings.Default.CAT_COM, Settings.Default.CAT_Baud, Settings.Default.CATNAME));
            Assert.Equal("CAT : " + device + " / " + van + " / LAN / 127.0.0.7", app.Text("lbl_catinfo"));
        }
    }

    [Fact]
    public void CatSettingsSaveASerialPortButRefuseTheCidPort()
    {
        using (SerialDevice cat = new SerialDevice())
        using (SerialDevice cid = new SerialDevice())
        {
            Save("KICC", "LAN", "127.0.0.9", "", -1, "TS-132N");
            // With the CID port saved first, the CAT window lists that port with a "(CID)" suffix.
            Settings.Default.CID_COM = cid.Port;
            Settings.Default.Save();

            CatSettings window = app.Open<CatSettings>("btn_catsetting");
            app.OnUi(() => { Control<RadioButton>(window, "cat_serial").PerformClick(); return 0; });
            // Switching to serial with no port or speed chosen is refused, and the saved LAN
            // settings stay as they were.
            Assert.Contains("포트와 속도를 선택", ClickAndDismiss(Control<Button>(window, "savebtn")));
            Assert.Equal(("KICC", "LAN", "127.0.0.9"), (Settings.Default.VAN, Settings.Default.catInterface, Settings.Default.CAT_IP));

            app.OnUi(() =>
            {
                // Choosing the CID port is refused even with a speed chosen.
                Control<ComboBox>(window, "serialportlist").SelectedItem = cid.Port + "(CID)";
                Control<ComboBox>(window, "baudspeed").SelectedItem = "38400";
                return 0;
            });
            ClickAndDismiss(Control<Button>(window, "savebtn"));
            Assert.Equal(("KICC", "LAN", "127.0.0.9"), (Settings.Default.VAN, Settings.Default.catInterface, Settings.Default.CAT_IP));

            app.OnUi(() =>
            {
                // The 38400 chosen in the step before is still selected, so this save stores it.
                Control<ComboBox>(window, "serialportlist").SelectedItem = cat.Port;
                Control<Button>(window, "savebtn").PerformClick();
                return 0;
            });
            Assert.Equal(("Serial", "", cat.Port, 38400), (Settings.Default.catInterface, Settings.Default.CAT_IP, Settings.Default.CAT_COM, Settings.Default.CAT_Baud));
            Assert.Equal("CAT : TS-132N / KICC / Serial / " + cat.Port + " / 38400", app.Text("lbl_catinfo"));

            window = app.Open<CatSettings>("btn_catsetting");
            // On reopening, the saved CAT port is listed with a "(CAT)" suffix.
            Assert.Equal(cat.Port + "(CAT)", app.OnUi(() => Control<ComboBox>(window, "serialportlist").SelectedItem));
            Assert.Equal("38400", app.OnUi(() => Control<ComboBox>(window, "baudspeed").SelectedItem));
            app.OnUi(() => { window.Close(); return 0; });
        }
    }

    [Fact]
    public void CidSettingsSaveThePortButRefuseTheCatPort()
    {
        using (SerialDevice cat = new SerialDevice())
        using (SerialDevice cid = new SerialDevice())
        {
            Save("KIS", "Serial", "", cat.Port, 9600, "KIS-7430");
            Settings.Default.CID_COM = "";
            CidSettingcs window = app.Open<CidSettingcs>("btn_cidsetting");
            // Saving or connecting with no port chosen is refused.
            Assert.Contains("포트를 선택", ClickAndDismiss(Control<Button>(window, "savebtn")));
            Assert.Contains("포트를 선택", ClickAndDismiss(Control<Button>(window, "connectbtn")));
            // The saved CAT port, listed with "(CAT)", is refused as a CID port, and CID_COM stays
            // empty.
            app.OnUi(() => Control<ComboBox>(window, "CID_comlist").SelectedItem = cat.Port + "(CAT)");
            ClickAndDismiss(Control<Button>(window, "savebtn"));
            Assert.Equal("", Settings.Default.CID_COM);

            app.OnUi(() =>
            {
                Control<ComboBox>(window, "CID_comlist").SelectedItem = cid.Port;
                Control<Button>(window, "savebtn").PerformClick();
                return 0;
            });
            // The test never sets a speed, yet 19200 is expected to be saved.
            Assert.Equal((cid.Port, 19200), (Settings.Default.CID_COM, Settings.Default.CID_BAUD));
            Assert.StartsWith("CID : " + cid.Port + " / ", app.Text("lbl_cidinfo"));

            window = app.Open<CidSettingcs>("btn_cidsetting");
            // On reopening, the saved CID port is listed with a "(CID)" suffix.
            Assert.Equal(cid.Port + "(CID)", app.OnUi(() => Control<ComboBox>(window, "CID_comlist").SelectedItem));
            app.OnUi(() => { window.Close(); return 0; });
        }
    }

    [Fact]
    public void HardwareSettingsListSaveAndRemoveDevices()
    {
        DatabaseHandler db = AppFixture.EmptyHardwareTable();
        using (SerialDevice printer = new SerialDevice())
        {
            db.AddHardware(0, "EPSON Printer", printer.Port, 9600);
            HardwareSetting window = app.Open<HardwareSetting>("btn_hardware");
            DataGridView grid = Control<DataGridView>(window, "hardwareList");
            // The grid shows the table row with its baud as the number 9600.
            Assert.Equal(new object[] { "EPSON Printer", printer.Port, 9600 }, app.OnUi(() => grid.Rows[0].Cells.Cast<DataGridViewCell>().Select(c => c.Value).ToArray()));

            app.OnUi(() =>
            {
                // Of the three added rows, only the Sewoo one is expected to be saved; the row
                // with an empty port and the row with baud "fast" are dropped.
                grid.Rows.Add("Sewoo Printer", "/dev/ttyUSB9", "115200");
                grid.Rows.Add("EPSON Printer", "", "9600");
                grid.Rows.Add("EPSON Printer", "/dev/ttyUSB8", "fast");
                Control<Button>(window, "btn_save").PerformClick();
                return 0;
            });
            // The window closes once the save finishes.
            Assert.False(app.OnUi(() => window.Visible), "the save went through to the end");
            Assert.Equal(new[] { printer.Port + "=EPSON Printer@9600", "/dev/ttyUSB9=Sewoo Printer@115200" },
                db.SelectHardware().Tables[0].Rows.Cast<DataRow>().Select(r => r["hd_comport"] + "=" + r["hd_name"] + "@" + r["hd_baud"]));

            // The printer's port is opened through a second Hardware object before the row is
            // deleted.
            Hardware held = Hardware.Deserialize(new[] { "EPSON Printer", printer.Port, "9600" });
            Assert.True(held.OpenPort());
            window = app.Open<HardwareSetting>("btn_hardware");
            grid = Control<DataGridView>(window, "hardwareList");
            app.OnUi(() =>
            {
                // The private row index is set and the private delete handler is invoked by
                // reflection, so renaming either breaks this test at run time.
                typeof(HardwareSetting).GetField("currentMouseOverRow", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(window, 0);
                typeof(HardwareSetting).GetMethod("Delete_Clicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new object[] { null, EventArgs.Empty });
                return 0;
            });
            Assert.Equal("/dev/ttyUSB9", app.OnUi(() => grid.Rows[0].Cells[1].Value));
            Assert.Equal(new object[] { "/dev/ttyUSB9" }, db.SelectHardware().Tables[0].Rows.Cast<DataRow>().Select(r => r["hd_comport"]));
            // Deleting the row must leave the port of the Hardware that GetHardware returns for
            // this path closed.
            Assert.False(SerialDevice.PortOf(Hardware.GetHardware(printer.Port)).IsOpen, "removing a device closes its port");
            app.OnUi(() => { window.Close(); return 0; });
            // The saved Sewoo row is removed so later tests do not see it.
            db.RemoveHardware("/dev/ttyUSB9");
        }
    }

    [Fact]
    public void PrinterSettingsOpenFromTheMainWindow()
    {
        // The printer window only has to open and become visible; it is closed again on the UI
        // thread.
        printerSettings window = app.Open<printerSettings>("btn_printer");
        Assert.True(app.OnUi(() => window.Visible));
        app.OnUi(() => { window.Close(); return 0; });
    }
}
