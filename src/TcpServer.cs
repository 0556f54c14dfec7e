/*
 * Owns a TCP listener on port 13189 at the host's first IPv4 address and runs
 * clientHandler.runClient on a background thread. Start creates the handler that Stop and
 * GetClientHandler use, so it must run first. Stop asks the handler to stop, waits for its thread
 * to end, and then always closes the listener in finally.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System;
using System.Windows.Forms;
using System.Net.NetworkInformation;

namespace SystemTrayApp
{
    public class TcpServer
    {
        private TcpListener Listener;
        private Thread clientThread;
        private clientHandler c_handler;
        private IPAddress ipad;
        
        public TcpServer() {
            ipad = IPAddress.Parse(getIP4Address());
            this.Listener = new TcpListener(ipad, 13189);
        }

        public clientHandler GetClientHandler() {
            return this.c_handler;
        }
        /// <summary>
        /// Takes the first IPv4 address DNS lists for this host; if there is none, String.Empty is
        /// returned and IPAddress.Parse in the constructor throws.
        /// </summary>
        private string getIP4Address() {
            String IP4Address = String.Empty;
            foreach (IPAddress IPA in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (IPA.AddressFamily == AddressFamily.InterNetwork)
                {
                    IP4Address = IPA.ToString();
                    break;
                }
            }
            return IP4Address;
        }
        public void Stop()
        {
            try
            {
                Console.WriteLine("Server shutdown");
                // The listening socket is shut down here only when a connection is waiting; the
                // finally block closes it in every case.
                if(this.Listener.Pending())
                    this.Listener.Server.Shutdown(SocketShutdown.Both);
                Thread.Sleep(1);
                Console.WriteLine("Request kill Thread");
                this.c_handler.RequestStop();
                // Join blocks until runClient returns, so Stop lasts as long as the handler takes
                // to notice the stop request.
                this.clientThread.Join();
                Console.WriteLine("Thread kill");

            }
            catch (Exception e)
            {

                Console.WriteLine("tcpServer stop() : " + e.StackTrace);
                Console.WriteLine("tcpserver stop() : " + e.Message);
            }
            finally {
                
                this.Listener.Server.Close(0);
                this.Listener.Stop();
                Console.WriteLine("Server kill");
            }
        }
        public void Start()
        {
            try
            {
                this.Listener.Server.ReceiveTimeout = 1300;
                this.Listener.Start();
                c_handler = new clientHandler(this.Listener);
                clientThread = new Thread(new ThreadStart(c_handler.runClient));
                // A background thread does not keep the process alive if Stop is never called.
                clientThread.IsBackground = true;
                clientThread.Start();
                Thread.Sleep(1);

                // Spins until the new thread reports alive, so Start returns only once runClient
                // has begun.
                do
                {

                } while (clientThread.IsAlive != true);
                
            }
            catch (Exception e)
            {
                // A failure here, such as the port already being in use, is shown to the user and
                // Start still returns normally.
                MessageBox.Show("tcpServer : " + e.Message);
            }
        }
    }
}
