// A small stand-in for the game's ranking server (which is not rebuilt), written for this project from the game's
// RankingRequest: it records the scores sent per level and player guid and answers the rankings in the format
// RankingRequest.RequestReceived reads. It listens on http://127.0.0.1:<port>/ (args: [port, default 8765]
// [data file, default rankings.json next to it]); the game reaches it through the https_proxy variable, as a proxy,
// and the https request comes through a CONNECT tunnel with TLS under a certificate made at each start for the
// game's server name, written beside the data file (rankings.crt), which the game trusts through SSL_CERT_FILE.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using velralix;

namespace RankingServer
{
    record Entry(int Level, Guid Guid, string Name, int Score, int Time, int Caught, int Shots);

    static class Program
    {
        static string _file;
        static List<Entry> _entries;
        static X509Certificate2 _certificate;

        static async Task Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            _file = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "rankings.json");
            _entries = File.Exists(_file) ? JsonSerializer.Deserialize<List<Entry>>(File.ReadAllText(_file)) : new List<Entry>();
            CertificateRequest request = new CertificateRequest("CN=scores.example", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("scores.example");
            request.CertificateExtensions.Add(names.Build());
            _certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            File.WriteAllText(Path.ChangeExtension(_file, ".crt"), _certificate.ExportCertificatePem());
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/");
            while (true)
            {
                _ = _Serve(await listener.AcceptTcpClientAsync());
            }
        }

        /// One GET per connection; the target may be a path or, from a proxy client, a whole URL. A CONNECT opens the
        /// tunnel in which the GET comes under TLS.
        static async Task _Serve(TcpClient client)
        {
            using (client)
            {
                Stream stream = client.GetStream();
                string[] request;
                while (true)
                {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    request = ((await reader.ReadLineAsync()) ?? "").Split(' ');
                    while (!string.IsNullOrEmpty(await reader.ReadLineAsync()))
                    {
                    }
                    if (request[0] != "CONNECT")
                        break;
                    await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                    SslStream ssl = new SslStream(stream);
                    await ssl.AuthenticateAsServerAsync(_certificate);
                    stream = ssl;
                }
                string body = request.Length > 1 ? _Answer(new Uri(new Uri("http://127.0.0.1/"), request[1])) : "";
                await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body));
            }
        }

        static string _Answer(Uri uri)
        {
            var q = HttpUtility.ParseQueryString(uri.Query);
            int level = int.Parse(q["level"]);
            Guid guid = Guid.Parse(q["guid"]);
            string name = q["name"] ?? "";
            int score = int.Parse(q["score"] ?? "0");
            // Each request gets what its caller shows: the rankings dialog all, the main menu names and scores,
            // the level start the scores, the end of a level the rank.
            string type = q["id"] switch { "GAMESTART" or "MAINMENU" => "semi_full", "LVLSTART" => "other", "EOL" or "EOG" => "player_pos", _ => "full" };
            StringBuilder sb = new StringBuilder("+<game_version>" + q["version"].Split('_')[0] + "</game_version><data_type>" + type + "</data_type><hiscores_suh>");
            lock (_entries)
            {
                if (score > 0 && q["crc"] == fgGenerics.ComputeCRC(name, score))
                {
                    _entries.RemoveAll(e => e.Level == level && e.Guid == guid);
                    _entries.Add(new Entry(level, guid, name, score, int.Parse(q["time_level"]), int.Parse(q["caught"]), int.Parse(q["shots"])));
                    File.WriteAllText(_file, JsonSerializer.Serialize(_entries));
                }
                int pos = 0;
                foreach (Entry e in _entries.Where(e => e.Level == level).OrderByDescending(e => e.Score))
                {
                    pos++;
                    if (type == "player_pos" && e.Guid != guid)
                        continue;
                    sb.Append("<line><pos>" + pos + "</pos>");
                    if (type == "full" || type == "semi_full")
                        sb.Append("<name>" + SecurityElement.Escape(e.Name) + "</name>");
                    if (type != "player_pos")
                        sb.Append("<score>" + e.Score + "</score>");
                    if (type == "full")
                        sb.Append("<time>" + e.Time + "</time><caught>" + e.Caught + "</caught><shots>" + e.Shots + "</shots>");
                    if (type != "other")
                        sb.Append("<guid>" + e.Guid + "</guid>");
                    sb.Append("</line>");
                }
            }
            return sb.Append("</hiscores_suh>").ToString();
        }
    }
}
