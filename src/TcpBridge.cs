/*
 * Listens on loopback port 50000 and runs TcpClientThread's run method on a background thread.
 * Start must run before Stop; Stop asks that thread to stop, waits for it and then closes the
 * listener.
 */
using System;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SystemTrayApp
{
    public class TcpBridge
    {
        private TcpListener listener;
        private Thread clientThread;
        private TcpClientThread c_handler;
        private IPAddress ipad;

        public TcpBridge()
        {
            // Loopback only: the bridge relays to the WebSocket server, which serves this PC alone.
            ipad = IPAddress.Loopback;
            Console.WriteLine("local : " + ipad.AddressFamily.ToString());

            listener = new TcpListener(ipad, 50000);
        }

        public void Start()
        {
            try
            {
                listener.Server.ReceiveTimeout = 1300;
                listener.Start();

                c_handler = new TcpClientThread(listener);
                clientThread = new Thread(new ThreadStart(c_handler.run));
                // Background, so this thread alone does not keep the process running.
                clientThread.IsBackground = true;
                clientThread.Start();
                // Together with the loop after it, holds Start until the new thread reports alive.
                System.Threading.Thread.Sleep(1);
                while (!clientThread.IsAlive) ;


            }
            catch (Exception e)
            {
                Console.WriteLine("TcpBridge start() : " + e.Message);
            }
        }
        public void Stop()
        {
            try
            {
                if (listener.Pending())
                {
                    listener.Server.Shutdown(SocketShutdown.Both);
                }
                System.Threading.Thread.Sleep(1);
                Console.WriteLine("Request kill Thread");
                c_handler.requestStop();
                Console.WriteLine("join");
                // Blocks until run returns after requestStop.
                clientThread.Join();
                Console.WriteLine("kill");
            }
            catch { }
            finally
            {
                Console.WriteLine("Shutdown");
                // Runs even when Stop failed earlier, for example when Start never ran and
                // c_handler is null, since the empty catch swallows that exception.
                listener.Server.Close(0);
                listener.Stop();
            }
        }

    }

}
