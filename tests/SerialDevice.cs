using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using Xunit;

/// <summary>
/// A serial device played by the test on a socat pseudo-terminal pair: the program opens Port
/// (a link under /dev/ttyUSB, so the settings windows list it), the test reads and writes Device.
/// </summary>
public class SerialDevice : IDisposable
{
    private static int next = 70;
    private readonly Process socat;
    private readonly FileStream line;
    public readonly string Port;
    public readonly SerialPort Device;

    public SerialDevice()
    {
        int n = Interlocked.Increment(ref next);
        Port = "/dev/ttyUSB" + n;
        string device = Path.Combine(Path.GetTempPath(), "device" + n);
        File.Delete(Port);
        File.Delete(device);
        socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={Port} pty,raw,echo=0,link={device}") { UseShellExecute = false });
        Assert.True(AppFixture.Until(() => File.Exists(Port) && File.Exists(device)), "socat made no pty pair");
        // Held open so that the pair outlives the program closing its end (a hang-up ends socat).
        line = new FileStream(Port, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        Device = new SerialPort(device, 19200) { ReadTimeout = 5000 };
        Device.Open();
    }

    public byte[] Read(int count)
    {
        byte[] data = new byte[count];
        for (int got = 0; got < count;)
            got += Device.Read(data, got, count - got);
        return data;
    }

    public bool Quiet(int ms = 1000)
    {
        Thread.Sleep(ms);
        return Device.BytesToRead == 0;
    }

    public void Write(byte[] data) => Device.Write(data, 0, data.Length);

    /// <summary>
    /// Mono never raises SerialPort.DataReceived, so once the program's port (the "port" field of
    /// its Serial or Hardware) holds the bytes, the event is raised as the Windows driver would.
    /// </summary>
    public static void Deliver(object owner, int count)
    {
        SerialPort port = PortOf(owner);
        Assert.True(AppFixture.Until(() => port.BytesToRead >= count), "the bytes did not reach the program's port");
        object args = Activator.CreateInstance(typeof(SerialDataReceivedEventArgs), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { SerialData.Chars }, null);
        typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(SerialDataReceivedEventArgs) }, null)
            .Invoke(port, new[] { args });
    }

    public static SerialPort PortOf(object owner) =>
        (SerialPort)owner.GetType().GetField("port", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

    public void Dispose()
    {
        Device.Close();
        line.Dispose();
        socat.Kill();
        socat.WaitForExit();
        File.Delete(Port);
    }
}
