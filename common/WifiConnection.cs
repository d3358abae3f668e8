using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;

namespace CaptureCommon
{
    /// <summary>Finds the Canon camera on the Wi-Fi network the way CCAPI cameras announce
    /// themselves: an SSDP search for the camera control service, whose answer names the
    /// camera's device description, which holds the CCAPI address (X_accessURL).</summary>
    /// <remarks>The search goes to the host:port that the environment variable
    /// CANON_CCAPI_DISCOVERY names: the SSDP multicast group 239.255.255.250:1900 on the camera's
    /// network, or a camera's own address. Unset, no search is made and no camera is found.</remarks>
    public class WifiConnection
    {
        private const string ServiceType = "urn:schemas-canon-com:service:ICPO-CameraControlAPIService:1";
        private readonly bool keepSearching;
        private volatile bool aborted;
        private UdpClient udp;

        /// <param name="keepSearching">true: search until a camera answers or AbortDiscovery is
        /// called; false: one search of three seconds.</param>
        public WifiConnection(bool keepSearching)
        {
            this.keepSearching = keepSearching;
        }

        /// <summary>Returns the camera's CCAPI base address (such as http://host:8080/ccapi), or
        /// null when no camera answered or the search was aborted.</summary>
        public string Execute()
        {
            string setting = Environment.GetEnvironmentVariable("CANON_CCAPI_DISCOVERY");
            if (string.IsNullOrEmpty(setting))
            {
                return null;
            }
            string[] target = setting.Split(':');
            var endPoint = new IPEndPoint(IPAddress.Parse(target[0]), int.Parse(target[1]));
            byte[] search = Encoding.ASCII.GetBytes("M-SEARCH * HTTP/1.1\r\nHOST: " + endPoint + "\r\nMAN: \"ssdp:discover\"\r\nMX: 2\r\nST: " + ServiceType + "\r\n\r\n");
            try
            {
                using (udp = new UdpClient(0))
                {
                    udp.Client.ReceiveTimeout = 3000;
                    do
                    {
                        udp.Send(search, search.Length, endPoint);
                        try
                        {
                            while (!aborted)
                            {
                                IPEndPoint sender = null;
                                string[] reply = Encoding.ASCII.GetString(udp.Receive(ref sender)).Split(new[] { "\r\n" }, StringSplitOptions.None);
                                string location = reply.Where(line => line.StartsWith("LOCATION:", StringComparison.OrdinalIgnoreCase)).Select(line => line.Substring(9).Trim()).FirstOrDefault();
                                if (location != null && reply.Any(line => line.Contains(ServiceType)))
                                {
                                    return XDocument.Load(location).Descendants().First(element => element.Name.LocalName == "X_accessURL").Value.Trim();
                                }
                            }
                        }
                        catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
                        {
                        }
                    }
                    while (keepSearching && !aborted);
                }
            }
            catch (Exception ex) when (aborted || ex is SocketException || ex is WebException)
            {
                // Aborted, no network, or the camera went away before its description was read.
            }
            return null;
        }

        /// <summary>Stops a search in progress; Execute then returns null.</summary>
        public void AbortDiscovery()
        {
            aborted = true;
            udp?.Close();
        }
    }
}
