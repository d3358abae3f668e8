// Stand-in for BroadcastMulticastDNS.exe, the helper that the capture programs start (with one
// argument, "asdf") while their WebSocket listener is on, so that the phone app can find this
// computer over multicast DNS. It announces nothing here: it only waits on TCP 127.0.0.1:42345
// and ends when a connection sends the line "shutdown", as the capture programs do to stop it.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

class Program
{
    static void Main(string[] args)
    {
        var listener = new TcpListener(IPAddress.Loopback, 42345);
        listener.Start();
        Console.WriteLine("BroadcastMulticastDNS stand-in (" + string.Join(" ", args) + ") waiting on 127.0.0.1:42345");
        while (true)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            using (var reader = new StreamReader(client.GetStream()))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim() == "shutdown")
                    {
                        Console.WriteLine("shutdown");
                        return;
                    }
                }
            }
        }
    }
}
