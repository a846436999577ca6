// Stand-in for the game's dedicated server and its remote API under /vrageremote/v1/, written from
// this project's callers (014 RemoteClient): it checks each request's signature and serves a small
// world kept in memory. Usage: RemoteServer <port> <Base64 key>; it listens on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace RemoteServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: RemoteServer <port> <Base64 key>");
                return 1;
            }
            var server = new MyRemoteServer(Convert.FromBase64String(args[1]));
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", args[0]));
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:{0}", args[0]);
            // One request at a time, so the world needs no locks.
            while (true)
                server.Serve(listener.GetContext());
        }
    }

    class MyPosition { public double X, Y, Z; }
    class MyEntity { public long EntityId; public string DisplayName; public MyPosition Position; }
    class MyMovingEntity : MyEntity { public double Mass; public float LinearSpeed, DistanceToPlayer; public string Kind; }
    class MyGrid : MyMovingEntity { public string GridSize, OwnerDisplayName; public int BlocksCount, PCU; public long OwnerSteamId; public bool IsPowerSwitchOn; }
    class MyPlayer { public long SteamID; public string DisplayName, FactionTag, FactionName; public int PromoteLevel; }
    class MyChatMessage { public long SteamID; public string DisplayName, Content; public long Timestamp; }

    class MyRemoteServer
    {
        const long ServerId = 90000000000000001;
        static readonly string[] m_chatter = { "Hello everyone!", "Anyone selling ice?", "/report someone is grinding my base" };
        readonly byte[] m_key;
        readonly HashSet<string> m_nonces = new HashSet<string>();
        readonly JavaScriptSerializer m_json = new JavaScriptSerializer();
        readonly Random m_random = new Random(1);
        readonly DateTime m_start = DateTime.UtcNow;
        DateTime m_lastChatter = DateTime.UtcNow;
        bool m_stopped;
        double m_cpuLoad = 30;

        readonly List<MyPlayer> m_players = new List<MyPlayer>(), m_banned = new List<MyPlayer>(), m_kicked = new List<MyPlayer>();
        readonly List<MyGrid> m_grids = new List<MyGrid>();
        readonly List<MyMovingEntity> m_characters = new List<MyMovingEntity>(), m_floatingObjects = new List<MyMovingEntity>();
        readonly List<MyEntity> m_planets = new List<MyEntity>(), m_asteroids = new List<MyEntity>();
        readonly List<MyChatMessage> m_chat = new List<MyChatMessage>();

        public MyRemoteServer(byte[] key)
        {
            m_key = key;
            long id = 1000;
            foreach (var name in new[] { "Alice", "Bob", "Carol", "Dave", "Eve" })
            {
                var player = new MyPlayer { SteamID = 76561198000000000 + m_players.Count, DisplayName = name, FactionTag = "MIN", FactionName = "Miners" };
                m_players.Add(player);
                m_characters.Add(new MyMovingEntity { EntityId = id++, DisplayName = name, Mass = 100, LinearSpeed = 2, Position = NewPosition() });
            }
            for (int i = 1; i <= 45; i++)
            {
                var owner = m_players[i % m_players.Count];
                int blocks = m_random.Next(10, 500);
                m_grids.Add(new MyGrid { EntityId = id++, DisplayName = string.Format("Grid {0:00}", i), GridSize = i % 3 == 0 ? "Small" : "Large", BlocksCount = blocks, PCU = blocks * 3,
                    Mass = blocks * 250, LinearSpeed = i % 4, DistanceToPlayer = m_random.Next(5000), OwnerSteamId = owner.SteamID, OwnerDisplayName = owner.DisplayName, IsPowerSwitchOn = true, Position = NewPosition() });
            }
            foreach (var kind in new[] { "Ore", "Ingot", "Component", "Ore" })
                m_floatingObjects.Add(new MyMovingEntity { EntityId = id++, DisplayName = kind, Kind = kind, Mass = 10, LinearSpeed = 1, DistanceToPlayer = 50, Position = NewPosition() });
            foreach (var name in new[] { "EarthLike", "Moon" })
                m_planets.Add(new MyEntity { EntityId = id++, DisplayName = name, Position = NewPosition() });
            for (int i = 1; i <= 5; i++)
                m_asteroids.Add(new MyEntity { EntityId = id++, DisplayName = "Asteroid " + i, Position = NewPosition() });
        }

        MyPosition NewPosition() { return new MyPosition { X = m_random.Next(-50000, 50000), Y = m_random.Next(-50000, 50000), Z = m_random.Next(-50000, 50000) }; }

        public void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            int status = 200;
            string body = null;
            try
            {
                if (!IsSigned(request))
                    status = 403;
                else if (m_stopped)
                {
                    status = 503;
                    body = m_json.Serialize(new { error = "The server is stopped." });
                }
                else
                {
                    var data = Route(request);
                    body = m_json.Serialize(new { data, meta = new { apiVersion = "1.0", queryTime = "0" } });
                }
            }
            catch (KeyNotFoundException) { status = 404; }
            catch (Exception e) when (e is FormatException || e is InvalidOperationException) { status = 400; }
            Console.WriteLine("{0} {1} {2}", request.HttpMethod, request.Url.PathAndQuery, status);
            context.Response.StatusCode = status;
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }

        /// <summary>
        /// Rebuilds the text the client signs, "path[?query]", nonce and date, one per line; a
        /// wrong key, a date more than five minutes off or a nonce seen before fails.
        /// </summary>
        bool IsSigned(HttpListenerRequest request)
        {
            var auth = request.Headers["Authorization"];
            var date = request.Headers["Date"];
            DateTime sent;
            if (auth == null || date == null || auth.IndexOf(':') < 0
                || !DateTime.TryParseExact(date, "r", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out sent)
                || Math.Abs((DateTime.UtcNow - sent).TotalMinutes) > 5)
                return false;
            var nonce = auth.Substring(0, auth.IndexOf(':'));
            var nl = Environment.NewLine;
            var message = Uri.UnescapeDataString(request.Url.AbsolutePath + request.Url.Query) + nl + nonce + nl + date + nl;
            using (var hmac = new HMACSHA1(m_key))
            {
                var hash = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(message)));
                return auth.Substring(nonce.Length + 1) == hash && m_nonces.Add(nonce);
            }
        }

        object Route(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (path.Length < 3 || path[0] != "vrageremote" || path[1] != "v1")
                throw new KeyNotFoundException();
            var resource = request.HttpMethod + " " + string.Join("/", path.Skip(2).Take(2));
            long id = path.Length > 4 ? long.Parse(path[4]) : 0;
            switch (resource)
            {
                case "GET server/ping": return new { Result = "Pong" };
                case "GET server": return Health();
                // This only flags the world as stopped. Every later signed request then gets 503
                // while the process keeps listening, whereas the game's remote API ends the server
                // session itself.
                case "DELETE server": m_stopped = true; return null;
                case "GET session/chat": return new { Messages = ReadChat(long.Parse(request.QueryString["Date"])) };
                case "POST session/chat":
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        m_chat.Add(new MyChatMessage { SteamID = ServerId, DisplayName = "Server", Content = m_json.Deserialize<string>(reader.ReadToEnd()), Timestamp = DateTime.UtcNow.Ticks });
                    return null;
                case "GET session/players": return new { Players = m_players };
                case "GET admin/bannedPlayers": return new { BannedPlayers = m_banned };
                case "GET admin/kickedPlayers": return new { KickedPlayers = m_kicked };
                // This is always an empty list here, whereas the game server lists the players it
                // has marked as cheaters.
                case "GET admin/cheaters": return new { Cheaters = new object[0] };
                case "POST admin/bannedPlayers": Move(m_players, m_banned, id); return null;
                case "DELETE admin/bannedPlayers": m_banned.Remove(Find(m_banned, p => p.SteamID == id)); return null;
                case "POST admin/kickedPlayers": Move(m_players, m_kicked, id); return null;
                case "DELETE admin/kickedPlayers": m_kicked.Remove(Find(m_kicked, p => p.SteamID == id)); return null;
                case "POST admin/promotedPlayers": Promote(id, 1); return null;
                case "DELETE admin/promotedPlayers": Promote(id, -1); return null;
                case "GET session/grids": return new { Grids = m_grids };
                case "GET session/characters": return new { Characters = m_characters };
                case "GET session/floatingObjects": return new { FloatingObjects = m_floatingObjects };
                case "GET session/planets": return new { Planets = m_planets };
                case "GET session/asteroids": return new { Asteroids = m_asteroids };
                case "POST session/poweredGrids": Find(m_grids, g => g.EntityId == id).IsPowerSwitchOn = true; return null;
                case "DELETE session/poweredGrids": Find(m_grids, g => g.EntityId == id).IsPowerSwitchOn = false; return null;
                case "PATCH session/grids": Find(m_grids, g => g.EntityId == id).LinearSpeed = 0; return null;
                case "PATCH session/characters": Find(m_characters, c => c.EntityId == id).LinearSpeed = 0; return null;
                case "PATCH session/floatingObjects": Find(m_floatingObjects, f => f.EntityId == id).LinearSpeed = 0; return null;
                case "DELETE session/grids": m_grids.Remove(Find(m_grids, g => g.EntityId == id)); return null;
                case "DELETE session/floatingObjects": m_floatingObjects.Remove(Find(m_floatingObjects, f => f.EntityId == id)); return null;
                case "DELETE session/planets": m_planets.Remove(Find(m_planets, p => p.EntityId == id)); return null;
                case "DELETE session/asteroids": m_asteroids.Remove(Find(m_asteroids, a => a.EntityId == id)); return null;
            }
            throw new KeyNotFoundException();
        }

        static T Find<T>(List<T> list, Func<T, bool> match) where T : class
        {
            var item = list.FirstOrDefault(match);
            if (item == null) throw new KeyNotFoundException();
            return item;
        }

        void Move(List<MyPlayer> from, List<MyPlayer> to, long steamId)
        {
            var player = Find(from, p => p.SteamID == steamId);
            from.Remove(player);
            to.Add(player);
        }

        void Promote(long steamId, int step)
        {
            var player = Find(m_players, p => p.SteamID == steamId);
            player.PromoteLevel = Math.Max(0, Math.Min(4, player.PromoteLevel + step));
        }

        /// <summary>
        /// Messages newer than the given ticks; a player speaks up now and then.
        /// </summary>
        List<MyChatMessage> ReadChat(long since)
        {
            if (m_players.Count > 0 && (DateTime.UtcNow - m_lastChatter).TotalSeconds >= 15)
            {
                m_lastChatter = DateTime.UtcNow;
                var player = m_players[m_random.Next(m_players.Count)];
                m_chat.Add(new MyChatMessage { SteamID = player.SteamID, DisplayName = player.DisplayName, Content = m_chatter[m_random.Next(m_chatter.Length)], Timestamp = DateTime.UtcNow.Ticks });
            }
            return m_chat.Where(m => m.Timestamp > since).ToList();
        }

        object Health()
        {
            // The load here is made up on each call rather than measured as in the game server. It
            // moves a quarter of the way toward 30, then a random step of -8 to 8 is added, and it
            // is floored at 0. For example, 50 becomes 50 + (30 - 50) / 4 = 45, then 37 to 53.
            // SimSpeed is likewise a random value from 0.9 up to 1.0, and Version is fixed.
            m_cpuLoad = Math.Max(0, m_cpuLoad + (30 - m_cpuLoad) / 4 + m_random.Next(-8, 9));
            return new
            {
                SimSpeed = 0.9 + m_random.NextDouble() / 10,
                SimulationCpuLoad = m_cpuLoad,
                TotalTime = (int)(DateTime.UtcNow - m_start).TotalSeconds,
                Players = m_players.Count,
                Version = "1.0.0",
                UsedPCU = m_grids.Sum(g => g.PCU),
                ServerName = "Stand-in Server",
                WorldName = "Stand-in World",
                ServerId,
            };
        }
    }
}
