using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using telvavo;
using velralix;
using Xunit;

namespace tests
{
    /// <summary>
    /// The stand-in ranking server (stubs/RankingServer), run as its own program on a free port with a fresh data
    /// file; the game reaches it as its proxy, as with https_proxy, and trusts its certificate, as with SSL_CERT_FILE.
    /// </summary>
    public sealed class RankingServerProcess : IDisposable
    {
        static readonly HashSet<string> Trusted = new HashSet<string>();
        readonly Process _process;
        readonly string _data = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        public readonly WebProxy Proxy;

        public RankingServerProcess()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "telvavo.slnx")))
                root = Path.GetDirectoryName(root);
            _process = Process.Start(new ProcessStartInfo("dotnet", ["run", "--project", Path.Combine(root, "stubs", "RankingServer"), "--", "0", _data]) { RedirectStandardOutput = true });
            string line;
            while (!(line = _process.StandardOutput.ReadLine()).StartsWith("Listening on "))
            {
            }
            Proxy = new WebProxy(line.Substring("Listening on ".Length));
            lock (Trusted)
                Trusted.Add(X509Certificate2.CreateFromPem(File.ReadAllText(Path.ChangeExtension(_data, ".crt"))).Thumbprint);
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) => errors == SslPolicyErrors.None || Trusted.Contains(cert.GetCertHashString());
        }

        public void Dispose()
        {
            _process.Kill(true);
            _process.WaitForExit();
            File.Delete(_data);
            File.Delete(Path.ChangeExtension(_data, ".crt"));
        }
    }

    /// <summary>
    /// The ranking answers read by the game's RankingRequest, one data type per caller. Needs Game1 (an X server)
    /// and the telvavo internals visible to the tests.
    /// </summary>
    [Collection("Game")]
    public class RankingTests : IClassFixture<RankingServerProcess>
    {
        readonly RankingServerProcess _server;
        readonly GameHost _game;

        public RankingTests(RankingServerProcess server, GameHost game)
        {
            _server = server;
            _game = game;
        }

        /// A request as the game sends it, through the given proxy; waits for the callback.
        static RankingPage Send(WebProxy proxy, int level, LevelSave ls, string id, bool answered = true)
        {
            WebRequest.DefaultWebProxy = proxy;
            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
            RankingRequest rr = new RankingRequest();
            rr.SendRequest(level, (success, user, r) => done.SetResult(success), ls, id);
            Assert.True(done.Task.Wait(30000));
            Assert.Equal(answered, done.Task.Result);
            return rr.RankingPage;
        }

        static string Lines(RankingPage page)
        {
            return string.Join(" | ", page.Lines.Select(l => $"{l.Pos} {l.Name} {l.Score} {l.Time} {l.Caught} {l.Shots}"));
        }

        [Fact]
        public void EachDataTypeIsRead()
        {
            Save save = Game1.Get.Save;
            for (int i = 0; i < save.Levels.Length; ++i)
                save.Levels[i] = new LevelSave();
            save.Name = "Bob";
            save.Guid = Guid.NewGuid();
            save.Levels[5] = new LevelSave { best_score = 300, caught_percentage = 50, shots = 9, time = 80 };
            Send(_server.Proxy, 5, save.Levels[5], "EOL");
            Send(_server.Proxy, -1, save.GenerateGlobalLevelSave(), "GAMESTART");
            save.Name = "Alice";
            save.Guid = Guid.NewGuid();
            save.Levels[5] = new LevelSave { best_score = 500, caught_percentage = 90, shots = 7, time = 60 };

            // Each caller gets its data type: the end of a level the rank only (player_pos), the rankings dialog
            // everything (full), the main menu names and scores (semi_full), the level start scores (other).
            RankingPage end = Send(_server.Proxy, 5, save.Levels[5], "EOL");
            Assert.Equal("1  0 0 0 0", Lines(end));
            Assert.Equal(1, end.LocalPlayerRank);
            RankingPage dialog = Send(_server.Proxy, 5, save.Levels[5], "RNKPAGE");
            Assert.Equal("1 Alice 500 60 90 7 | 2 Bob 300 80 50 9", Lines(dialog));
            Assert.Equal(1, dialog.LocalPlayerRank);
            Assert.Equal(Game1.Get.GetVersion(), dialog.GameVersion);
            RankingPage menu = Send(_server.Proxy, -1, save.GenerateGlobalLevelSave(), "MAINMENU");
            Assert.Equal("1 Alice 500 0 0 0 | 2 Bob 300 0 0 0", Lines(menu));
            Assert.Equal(1, menu.LocalPlayerRank);
            RankingPage start = Send(_server.Proxy, 5, null, "LVLSTART");
            Assert.Equal("1  500 0 0 0 | 2  300 0 0 0", Lines(start));
            Assert.Equal(-1, start.LocalPlayerRank);
        }

        [Fact]
        public void NoServerIsAFailure()
        {
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            WebProxy proxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port);
            closed.Stop();
            Assert.Empty(Send(proxy, -1, null, "MAINMENU", false).Lines);
        }

        /// While the answer is on its way: the request asked its proxy for a tunnel to the server's HTTPS port, and
        /// the rankings dialog, its focus switched, shows blank lines.
        [Fact]
        public void RankingsBeforeTheAnswer()
        {
            TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port);
            Task<TcpClient> accepted = proxy.AcceptTcpClientAsync();
            Rankings rankings = _game.Get(() =>
            {
                Rankings r = new Rankings();
                r.LoadContent();
                r.Open(-1);
                return r;
            });
            Assert.True(accepted.Wait(30000));
            using (TcpClient client = accepted.Result)
            {
                Assert.StartsWith("CONNECT scores.example:443 ", new StreamReader(client.GetStream()).ReadLine());
                _game.Do(() =>
                {
                    fgMenuDialog dialog = fgInterface.Get.Dialogs.Last(d => d.IsOpen && d.Name == "Rankings");
                    Assert.True(rankings.UICallback(dialog, "focus"));
                    Assert.Equal(" ", dialog.FindVariable("m_name1").Value);
                    dialog.Close();
                });
            }
            proxy.Stop();
        }
    
        /// The main menu's best players panel and the player's own rank, from the server's answer.
        [Fact]
        public void MainMenuShowsTheBestPlayersAndTheRank()
        {
            using RankingServerProcess server = new RankingServerProcess();
            Save save = Game1.Get.Save;
            Guid guid = save.Guid;
            save.Name = "Carol";
            save.Guid = Guid.NewGuid();
            Send(server.Proxy, -1, new LevelSave { best_score = 900, caught_percentage = 10, shots = 3, time = 30 }, "GAMESTART");
            save.Name = "Dave";
            save.Guid = guid;
            for (int i = 0; i < save.Levels.Length; ++i)
                save.Levels[i] = new LevelSave();

            // A new main menu asks for the rankings once the player has a name.
            _game.Do(() => fgGame.Get.SetGameModeId(Game1.GAME_MODE_LEVEL_SELECT));
            Assert.True(_game.WaitFor(() => fgGame.Get.GameMode is GMLevelSelect, 30));
            _game.Do(() =>
            {
                GameHost.CloseDialogs();
                fgGame.Get.SetGameModeId(Game1.GAME_MODE_MAINMENU);
            });
            Func<string, string> variable = name => velralix.fgInterface.Get.Dialogs.LastOrDefault(d => d.IsOpen && d.Name == "MainMenuPC")?.FindVariable(name)?.Value;
            Assert.True(_game.WaitFor(() => variable("m_name1") == "Carol", 30));
            Assert.Equal("900", _game.Get(() => variable("m_score1")));
            Assert.Equal(Game1.Get.GetString("NotRanked"), _game.Get(() => variable("m2_name3")));
        }
    }
}
