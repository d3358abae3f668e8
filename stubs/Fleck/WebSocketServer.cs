// Stand-in for the Fleck WebSocket server library (not served on NuGet): the members the capture
// programs call. The WebSocket protocol itself (RFC 6455 handshake, text and binary frames of any
// size, close) is done by websocket-sharp, a served package; this file hands each connection's
// events on to the handlers that the caller's configuration sets, as Fleck does.
using System;
using System.Net;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Fleck
{
    /// <summary>A connection as the caller's configuration sees it: its handlers, Send and Close.</summary>
    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<string> OnMessage { get; set; }
        Action<byte[]> OnBinary { get; set; }
        bool IsAvailable { get; }
        void Send(string message);
        void Close();
    }

    /// <summary>Listens on the location given (ws://address:port) and calls the configuration
    /// given to Start for every connection, before its OnOpen.</summary>
    public class WebSocketServer : IDisposable
    {
        private readonly WebSocketSharp.Server.WebSocketServer server;

        public WebSocketServer(string location, bool supportDualStack = true)
        {
            var uri = new Uri(location);
            server = new WebSocketSharp.Server.WebSocketServer(IPAddress.Parse(uri.Host), uri.Port, false);
            // websocket-sharp reports a connection torn down by Dispose as a fatal error; it is not.
            server.Log.Output = (data, file) => { };
        }

        public void Start(Action<IWebSocketConnection> config)
        {
            server.AddWebSocketService<Session>("/", session => config(session.Connection));
            server.Start();
        }

        public void Dispose()
        {
            server.Stop();
        }

        /// <summary>One connection: the handlers set by the configuration, and the websocket-sharp
        /// session that carries it.</summary>
        private sealed class Connection : IWebSocketConnection
        {
            private readonly Session session;

            public Connection(Session session)
            {
                this.session = session;
            }

            public Action OnOpen { get; set; } = () => { };
            public Action OnClose { get; set; } = () => { };
            public Action<string> OnMessage { get; set; } = message => { };
            public Action<byte[]> OnBinary { get; set; } = data => { };

            public bool IsAvailable => session.State == WebSocketState.Open;

            public void Send(string message)
            {
                if (IsAvailable)
                {
                    session.SendText(message);
                }
            }

            public void Close()
            {
                session.Context.WebSocket.CloseAsync();
            }
        }

        private sealed class Session : WebSocketBehavior
        {
            private readonly Connection connection;

            public Session()
            {
                connection = new Connection(this);
            }

            public IWebSocketConnection Connection => connection;

            public void SendText(string message)
            {
                Send(message);
            }

            protected override void OnOpen()
            {
                connection.OnOpen();
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                if (e.IsText)
                {
                    connection.OnMessage(e.Data);
                }
                else if (e.IsBinary)
                {
                    connection.OnBinary(e.RawData);
                }
            }

            protected override void OnClose(CloseEventArgs e)
            {
                connection.OnClose();
            }
        }
    }
}
