// Stand-in for the Fleck WebSocket server library, which NuGet does not serve here.
// Only the members the program calls; the socket work is handed to WebSocketSharp's server.
using System;
using System.Net;
using System.Threading.Tasks;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Fleck
{
    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<string> OnMessage { get; set; }
        Action<Exception> OnError { get; set; }
        IWebSocketConnectionInfo ConnectionInfo { get; }
        bool IsAvailable { get; }
        Task Send(string message);
        void Close();
    }

    public interface IWebSocketConnectionInfo
    {
        string ClientIpAddress { get; }
        string Host { get; }
    }

    public class ConnectionNotAvailableException : Exception
    {
        public ConnectionNotAvailableException(string message) : base(message) { }
    }

    public class WebSocketException : Exception
    {
        public WebSocketException(string message, Exception inner) : base(message, inner) { }
    }

    public class ListenerSocket
    {
        /// <summary>
        /// This stub only stores NoDelay, while in Fleck it sets the NoDelay option on the
        /// listening socket.
        /// </summary>
        public bool NoDelay { get; set; }
    }

    public class WebSocketServer : IDisposable
    {
        private readonly WebSocketSharp.Server.WebSocketServer server;

        public WebSocketServer(string location)
        {
            Uri uri = new Uri(location);
            server = new WebSocketSharp.Server.WebSocketServer(IPAddress.Parse(uri.Host), uri.Port);
            server.Log.Output = (data, file) => { };
        }

        /// <summary>
        /// This stub ignores the flag and never restarts the WebSocketSharp server after a listen
        /// error, unlike Fleck when this is true.
        /// </summary>
        public bool RestartAfterListenError { get; set; }

        public ListenerSocket ListenerSocket { get; } = new ListenerSocket();

        public void Start(Action<IWebSocketConnection> config)
        {
            // Only the root path is registered, so a client asking for another path is refused
            // here, while Fleck accepts any path.
            server.AddWebSocketService("/", () =>
            {
                WebSocketConnection connection = new WebSocketConnection();
                config(connection);
                return connection.Behavior;
            });
            try
            {
                server.Start();
            }
            catch (Exception e)
            {
                throw new WebSocketException(e.Message, e);
            }
        }

        public void Dispose()
        {
            server.Stop();
        }
    }

    internal class WebSocketConnection : IWebSocketConnection, IWebSocketConnectionInfo
    {
        private readonly Session session;

        public WebSocketConnection()
        {
            session = new Session(this);
        }

        internal WebSocketBehavior Behavior => session;

        public Action OnOpen { get; set; } = () => { };
        public Action OnClose { get; set; } = () => { };
        public Action<string> OnMessage { get; set; } = message => { };
        public Action<Exception> OnError { get; set; } = error => { };

        public IWebSocketConnectionInfo ConnectionInfo => this;
        public string ClientIpAddress => session.Context.UserEndPoint.Address.ToString();
        public string Host => session.Context.Host;
        public bool IsAvailable => session.State == WebSocketState.Open;

        public Task Send(string message)
        {
            TaskCompletionSource<bool> sent = new TaskCompletionSource<bool>();
            if (!IsAvailable)
            {
                sent.SetException(new ConnectionNotAvailableException("Data sent while closing or after close."));
                return sent.Task;
            }
            session.Post(message, done =>
            {
                if (done)
                    sent.SetResult(true);
                else
                    sent.SetException(new ConnectionNotAvailableException("The message could not be sent."));
            });
            return sent.Task;
        }

        public void Close()
        {
            session.Context.WebSocket.CloseAsync();
        }

        private class Session : WebSocketBehavior
        {
            private readonly WebSocketConnection connection;

            public Session(WebSocketConnection connection)
            {
                this.connection = connection;
            }

            public void Post(string message, Action<bool> completed) { SendAsync(message, completed); }

            protected override void OnOpen() { connection.OnOpen(); }
            protected override void OnClose(CloseEventArgs e) { connection.OnClose(); }
            protected override void OnMessage(MessageEventArgs e) { connection.OnMessage(e.Data); }
            protected override void OnError(ErrorEventArgs e) { connection.OnError(e.Exception); }
        }
    }
}
