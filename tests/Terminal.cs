/*
 * Plays a network device for tests: a TCP listener that accepts connections from the program and
 * reads or writes raw bytes on the newest one. Accept or TryAccept must succeed before Read,
 * ReadToEnd or Write, since they all use Client.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

/// <summary>A device on the network played by the test: a listener on a loopback address.</summary>
public class Terminal : IDisposable
{
    private readonly TcpListener listener;
    /// <summary>
    /// An accept left over from a timed-out TryAccept, so the next connection is not lost.
    /// </summary>
    private Task<TcpClient> pending;
    public TcpClient Client;

    public Terminal(string ip, int port)
    {
        listener = new TcpListener(IPAddress.Parse(ip), port);
        listener.Start();
    }

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    /// <summary>An accept that timed out stays pending, so it takes the next connection.</summary>
    public bool TryAccept(int ms)
    {
        Task<TcpClient> accept = pending ?? listener.AcceptTcpClientAsync();
        // A 100 ms wait that times out keeps the task here and returns false; the next call waits
        // on that same task.
        pending = accept.Wait(ms) ? null : accept;
        if (pending != null) return false;
        // Only the newest connection is kept.
        Client?.Close();
        Client = accept.Result;
        Client.ReceiveTimeout = 5000;
        return true;
    }

    public Terminal Accept(int ms = 5000)
    {
        Assert.True(TryAccept(ms), "nothing connected to the terminal");
        return this;
    }

    public byte[] Read(int count)
    {
        byte[] data = new byte[count];
        for (int got = 0; got < count;)
        {
            int n = Client.GetStream().Read(data, got, count - got);
            // Zero means the program closed the connection before count bytes arrived.
            if (n == 0) throw new EndOfStreamException();
            got += n;
        }
        return data;
    }

    /// <summary>Everything until the program closes the connection.</summary>
    public byte[] ReadToEnd()
    {
        MemoryStream all = new MemoryStream();
        Client.GetStream().CopyTo(all);
        return all.ToArray();
    }

    public void Write(params byte[] data) => Client.GetStream().Write(data, 0, data.Length);

    public void Dispose()
    {
        Client?.Close();
        listener.Stop();
    }

    /// <summary>
    /// Drops trailing zero bytes, so {1,2,0,0} becomes {1,2}; an all-zero frame gives an empty
    /// array because FindLastIndex returns -1.
    /// </summary>
    public static byte[] Trimmed(byte[] frame) => frame.Take(Array.FindLastIndex(frame, b => b != 0) + 1).ToArray();
}
