// Stands in for the game's server: the HTTP API that BriraTorServer, GameServer and CommandQueue call, on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RentaLia.Server.Commands;
using RentaLia.Server.Commands.Shared;
using RentaLia.Server.JsonUtilities;

namespace GameServerStandIn
{
    public sealed class Server : IDisposable
    {
        class Player
        {
            public string Id;
            public ulong RequestNumber;
            public string Save;
        }

        class ServerTimeNotify : ICodedSerializable
        {
            [JsonIgnore] public int Code => (int)ServerNotifications.SERVER_TIME_NOTIFY;
            [JsonConverter(typeof(MillisecondsToDateTimeConverter))] public DateTime wcServerTime;
        }

        class LoadPlayerStateResponse : ICommandResponse
        {
            public string playerSaveState;
            public bool Error;
        }

        readonly HttpListener listener = new HttpListener();
        readonly object gate = new object();
        readonly Dictionary<string, string> playerByToken = new Dictionary<string, string>();
        readonly Dictionary<string, Player> players = new Dictionary<string, Player>();

        public string Url { get; private set; }
        public int Port { get; private set; }
        readonly List<string> metricsBatches = new List<string>();
        /// <summary>The bodies of the POSTs received under /metrics/, in order.</summary>
        public IReadOnlyList<string> MetricsBatches { get { lock (gate) return metricsBatches.ToList(); } }
        /// <summary>The next this many requests with a token are answered 401, as for an expired token.</summary>
        public int RefuseTokens;

        /// <summary>Serves http://127.0.0.1:port (0 picks a free port) until disposed.</summary>
        public static Server Start(int port)
        {
            var server = new Server();
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            server.Port = port;
            server.Url = "http://127.0.0.1:" + port;
            server.listener.Prefixes.Add(server.Url + "/");
            server.listener.Start();
            new Thread(server.Serve) { IsBackground = true, Name = "GameServer" }.Start();
            return server;
        }

        public IReadOnlyCollection<string> PlayerIds { get { lock (gate) return players.Keys.ToList(); } }

        /// <summary>The last save (base64 zlib JSON) a player sent, or null.</summary>
        public string GetSavedState(string playerId)
        {
            lock (gate) return players.TryGetValue(playerId, out var p) ? p.Save : null;
        }

        public void Dispose()
        {
            if (listener.IsListening)
                listener.Stop();
            listener.Close();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try { Handle(context); }
                catch (Exception) { } // a client gone before its answer: the next request is served
            }
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            int status;
            string text;
            lock (gate)
            {
                try { (status, text) = Route(request, body.ToArray()); }
                catch (Exception e) when (e is IOException || e is JsonException || e is FormatException)
                {
                    (status, text) = (400, e.Message);
                }
            }
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = text.StartsWith("{") ? "application/json" : "text/plain";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        (int, string) Route(HttpListenerRequest request, byte[] body)
        {
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            bool post = request.HttpMethod == "POST", get = request.HttpMethod == "GET";
            if (post && path[0] == "metrics")
            {
                metricsBatches.Add(Encoding.UTF8.GetString(body));
                return (200, "");
            }

            string auth = request.Headers["Authorization"] ?? "";
            string token = auth.StartsWith("Bearer ") ? auth.Substring(7).Trim() : "";
            if (token.Length == 0)
                return (401, "missing bearer token");
            if (RefuseTokens > 0)
            {
                RefuseTokens--;
                return (401, "token refused");
            }

            if (get && path.Length == 1 && path[0] == "accountID")
                return playerByToken.TryGetValue(token, out var known) ? (200, known) : (404, "no player for this account");

            Player player;
            if (post && path.Length == 3 && path[0] == "player" && path[1] == "create")
            {
                player = new Player { Id = "p" + Guid.NewGuid().ToString("N") };
                players[player.Id] = player;
                playerByToken[token] = player.Id;
                return (200, PlayerData(player, request));
            }
            if (path.Length != 2 || !players.TryGetValue(path[path[0] == "player" ? 1 : 0], out player))
                return (404, "not found");
            if (get && path[0] == "player")
                return (200, PlayerData(player, request));
            if (post && path[1] == "process")
                return (200, Process(player, body, request));
            if (post && path[1] == "processImmediate")
                return (200, ProcessImmediate(player, body, request));
            return (404, "not found");
        }

        string PlayerData(Player player, HttpListenerRequest request)
        {
            Count(player, request);
            return JsonConvert.SerializeObject(new { playerID = player.Id, cohortID = 0UL, requestNumber = player.RequestNumber });
        }

        /// <summary>The number the client will send next, for the player data it reloads.</summary>
        static void Count(Player player, HttpListenerRequest request)
        {
            if (ulong.TryParse(request.Headers["RequestNumber"], out ulong number))
                player.RequestNumber = number + 1;
        }

        /// <summary>Int32 count, then per command an Int32 code and its JSON; stops at a code it cannot process.</summary>
        string Process(Player player, byte[] body, HttpListenerRequest request)
        {
            var reader = new BinaryReader(new MemoryStream(body));
            int count = reader.ReadInt32();
            ulong processed = 0;
            var notifications = new List<ICodedSerializable>();
            for (int i = 0; i < count; i++)
            {
                int code = reader.ReadInt32();
                JObject command = JObject.Parse(reader.ReadString());
                if (code == (int)ServerCommands.GET_SERVER_TIME)
                    notifications.Add(new ServerTimeNotify { wcServerTime = DateTime.UtcNow });
                else if (code == (int)ServerCommands.SAVE_PLAYER_STATE)
                    player.Save = (string)command["playerSaveState"];
                else
                    break;
                processed++;
            }
            Count(player, request);
            return JsonConvert.SerializeObject(new AsyncCommandProcessingResponse(processed, notifications));
        }

        string ProcessImmediate(Player player, byte[] body, HttpListenerRequest request)
        {
            var reader = new BinaryReader(new MemoryStream(body));
            int code = reader.ReadInt32();
            JObject.Parse(reader.ReadString());
            ICommandResponse response;
            if (code != (int)ServerCommands.LOAD_PLAYER_STATE)
                response = new ErrorResponse("unknown command " + code);
            else if (player.Save == null)
                response = new ErrorResponse("no saved player state");
            else
                response = new LoadPlayerStateResponse { playerSaveState = player.Save, Error = false };
            Count(player, request);
            return JsonConvert.SerializeObject(new ImmediateCommandProcessingResponse(response, new List<ICodedSerializable>()));
        }
    }
}
