// Stand-in for a Canon camera reached over Wi-Fi through its Camera Control API (CCAPI over HTTP
// with digest authentication), as the capture programs' Canon Wi-Fi import talks to it. Its card
// is a folder of JPEGs; it listens on this machine (127.0.0.1) only. Settings (environment):
//   STANDIN_CCAPI_FOLDER    the card: its *.jpg / *.jpeg files are the photos in sd/100CANON
//   STANDIN_CCAPI_PORT      HTTP port (default 8080); the CCAPI base is http://127.0.0.1:PORT/ccapi
//   STANDIN_CCAPI_SSDP_PORT UDP port on which it answers SSDP searches (default 1900)
//   STANDIN_CCAPI_USERNAME, STANDIN_CCAPI_PASSWORD  when set, every CCAPI request needs them
//                           (HTTP digest, qop=auth)
//   STANDIN_CCAPI_VERSIONS  the API versions it offers (default ver100,ver110,ver120); ver100
//                           answers with absolute "url" lists, later versions with "path" lists
// It runs until it is ended.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;

class Program
{
    const string ServiceType = "urn:schemas-canon-com:service:ICPO-CameraControlAPIService:1";
    const string Realm = "Canon CCAPI";
    static readonly string Card = Environment.GetEnvironmentVariable("STANDIN_CCAPI_FOLDER");
    static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("STANDIN_CCAPI_PORT") ?? "8080");
    static readonly int SsdpPort = int.Parse(Environment.GetEnvironmentVariable("STANDIN_CCAPI_SSDP_PORT") ?? "1900");
    static readonly string User = Environment.GetEnvironmentVariable("STANDIN_CCAPI_USERNAME");
    static readonly string Password = Environment.GetEnvironmentVariable("STANDIN_CCAPI_PASSWORD") ?? "";
    static readonly string[] Versions = (Environment.GetEnvironmentVariable("STANDIN_CCAPI_VERSIONS") ?? "ver100,ver110,ver120").Split(',');
    static readonly string Base = "http://127.0.0.1:" + Port;
    static readonly HashSet<string> Nonces = new HashSet<string>();

    static void Main()
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(Base + "/");
        listener.Start();
        new Thread(AnswerSearches) { IsBackground = true }.Start();
        Console.WriteLine("Canon CCAPI camera stand-in at " + Base + "/ccapi, SSDP on 127.0.0.1:" + SsdpPort + ", card " + Card);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            try
            {
                Serve(context.Request, context.Response);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                context.Response.StatusCode = 500;
            }
            context.Response.Close();
        }
    }

    /// <summary>Answers an SSDP M-SEARCH for the camera control service with the address of the
    /// device description.</summary>
    static void AnswerSearches()
    {
        using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, SsdpPort)))
        {
            while (true)
            {
                IPEndPoint sender = null;
                string search = Encoding.ASCII.GetString(udp.Receive(ref sender));
                if (search.StartsWith("M-SEARCH") && (search.Contains(ServiceType) || search.Contains("ssdp:all")))
                {
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age=1800\r\nEXT:\r\nLOCATION: " + Base + "/description.xml\r\n"
                        + "ST: " + ServiceType + "\r\nUSN: uuid:00000000-0000-0000-0000-000000000001::" + ServiceType + "\r\n\r\n");
                    udp.Send(answer, answer.Length, sender);
                }
            }
        }
    }

    static void Serve(HttpListenerRequest request, HttpListenerResponse response)
    {
        string path = request.Url.AbsolutePath.TrimEnd('/');
        Console.WriteLine(request.HttpMethod + " " + request.RawUrl);
        if (path == "/description.xml")
        {
            XNamespace upnp = "urn:schemas-upnp-org:device-1-0", canon = "urn:schemas-canon-com:schema-upnp";
            var description = new XElement(upnp + "root", new XElement(upnp + "device",
                new XElement(upnp + "friendlyName", "Canon camera (stand-in)"),
                new XElement(upnp + "serviceList", new XElement(upnp + "service",
                    new XElement(upnp + "serviceType", ServiceType),
                    new XElement(canon + "X_accessURL", new XAttribute(XNamespace.Xmlns + "ns", canon), Base + "/ccapi")))));
            Reply(response, 200, "text/xml", Encoding.UTF8.GetBytes(description.ToString()));
            return;
        }
        if (!Authorized(request))
        {
            string nonce = Guid.NewGuid().ToString("N");
            lock (Nonces) Nonces.Add(nonce);
            response.AddHeader("WWW-Authenticate", "Digest realm=\"" + Realm + "\", nonce=\"" + nonce + "\", qop=\"auth\", algorithm=MD5");
            Reply(response, 401, "application/json", Json(new { message = "Unauthorized" }));
            return;
        }
        // /ccapi/VERSION/contents[/sd[/100CANON[/FILE]]]
        string[] parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 1 && parts[0] == "ccapi")
        {
            Reply(response, 200, "application/json", Json(Versions.ToDictionary(version => version,
                version => new[] { new { path = "/ccapi/" + version + "/contents", get = true, put = false, post = false, delete = true } })));
            return;
        }
        string[] levels = { "sd", "100CANON" };
        if (parts.Length < 3 || parts.Length > 6 || parts[0] != "ccapi" || !Versions.Contains(parts[1]) || parts[2] != "contents"
            || parts.Skip(3).Take(2).Where((name, index) => name != levels[index]).Any())
        {
            Reply(response, 404, "application/json", Json(new { message = "Not found" }));
            return;
        }
        string here = "/" + string.Join("/", parts);
        if (parts.Length == 6)
        {
            string file = Path.Combine(Card, parts[5]);
            if (!File.Exists(file))
            {
                Reply(response, 404, "application/json", Json(new { message = "Not found" }));
            }
            else if (request.HttpMethod == "DELETE")
            {
                File.Delete(file);
                Reply(response, 200, "application/json", Json(new { }));
            }
            else
            {
                Reply(response, 200, "image/jpeg", File.ReadAllBytes(file));
            }
            return;
        }
        IEnumerable<string> names;
        if (parts.Length < 5)
        {
            names = new[] { levels[parts.Length - 3] };
        }
        else
        {
            string type = request.QueryString["type"];
            names = Directory.GetFiles(Card).Select(Path.GetFileName).OrderBy(name => name)
                .Where(name => type == null || (type == "jpeg" && (name.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase))));
        }
        // ver100 lists absolute addresses under "url"; later versions list paths under "path".
        bool urls = parts[1] == "ver100";
        var list = names.Select(name => (urls ? Base : "") + here + "/" + name).ToList();
        Reply(response, 200, "application/json", Json(new Dictionary<string, List<string>> { { urls ? "url" : "path", list } }));
    }

    static bool Authorized(HttpListenerRequest request)
    {
        if (string.IsNullOrEmpty(User))
        {
            return true;
        }
        string header = request.Headers["Authorization"] ?? "";
        if (!header.StartsWith("Digest "))
        {
            return false;
        }
        var fields = new Dictionary<string, string>();
        foreach (string field in header.Substring(7).Split(','))
        {
            int equals = field.IndexOf('=');
            if (equals > 0)
            {
                fields[field.Substring(0, equals).Trim()] = field.Substring(equals + 1).Trim().Trim('"');
            }
        }
        string Field(string name) => fields.TryGetValue(name, out string value) ? value : "";
        bool known;
        lock (Nonces) known = Nonces.Contains(Field("nonce"));
        string secret = Hash(User + ":" + Realm + ":" + Password), call = Hash(request.HttpMethod + ":" + Field("uri"));
        string expected = Hash(secret + ":" + Field("nonce") + ":" + Field("nc") + ":" + Field("cnonce") + ":" + Field("qop") + ":" + call);
        return known && Field("qop") == "auth" && Field("username") == User && Field("uri") == request.RawUrl && Field("response") == expected;
    }

    static string Hash(string text)
    {
        using (var md5 = MD5.Create())
        {
            return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
        }
    }

    static byte[] Json(object value)
    {
        return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
    }

    static void Reply(HttpListenerResponse response, int status, string contentType, byte[] body)
    {
        response.StatusCode = status;
        response.ContentType = contentType;
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body, 0, body.Length);
    }
}
