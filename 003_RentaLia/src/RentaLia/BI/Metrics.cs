using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RentaLia.BI.Endpoints;

namespace RentaLia.BI
{
    /// <summary>
    /// Queues events with the device information and sends them in batches through the endpoint
    /// given to Init. High priority events, a full batch or an old batch trigger a send; a failed
    /// batch is kept for the next one.
    /// </summary>
    public static class Metrics
    {
        /// <summary>
        /// Base of the Artemis collector URL that ArtemisEndpoint builds on. Empty means no URL,
        /// so nothing is sent anywhere.
        /// </summary>
        public static string EndpointBaseUrl = string.Empty;

        const int MaxQueuedEvents = 500;

        static readonly List<JObject> queue = new List<JObject>();
        static JObject device = new JObject();
        static IMetricsEndpoint endpoint;
        static string playerId;
        static int batchSize = 20;
        static double flushSeconds = 30;
        static DateTime lastFlush = DateTime.UtcNow;

        public static void SetDeviceInformation(string platform, string osVersion, string model, string appVersion, string bundleId, string language, IDictionary<string, string> ids)
        {
            device = new JObject
            {
                { "platform", platform },
                { "os_version", osVersion },
                { "model", model },
                { "app_version", appVersion },
                { "bundle_id", bundleId },
                { "language", language },
                { "ids", ids == null ? new JObject() : JObject.FromObject(ids) },
            };
        }

        public static void Init(string playerId, IMetricsEndpoint endpoint, JObject config)
        {
            Metrics.playerId = playerId;
            Metrics.endpoint = endpoint;
            queue.Clear();
            lastFlush = DateTime.UtcNow;
            Configure(config);
        }

        /// <summary>
        /// The collector URL for a game, or "" while EndpointBaseUrl is empty.
        /// </summary>
        public static string ArtemisEndpoint(string gameId)
        {
            if (string.IsNullOrEmpty(EndpointBaseUrl))
            {
                return string.Empty;
            }
            return EndpointBaseUrl.TrimEnd('/') + "/" + Uri.EscapeDataString(gameId ?? string.Empty);
        }

        /// <summary>
        /// Optional settings: "batch_size" (events per send) and "flush_seconds" (oldest a batch may
        /// get before a send).
        /// </summary>
        public static void Configure(JObject config)
        {
            if (config == null)
            {
                return;
            }
            batchSize = Math.Max(1, (int?)config["batch_size"] ?? batchSize);
            flushSeconds = (double?)config["flush_seconds"] ?? flushSeconds;
        }

        /// <summary>
        /// Returns false when the event is not queued, before Init.
        /// </summary>
        public static bool LogEvent(string eventName, JObject eventData, MetricsPriority priority = MetricsPriority.Normal)
        {
            if (endpoint == null)
            {
                return false;
            }
            queue.Add(new JObject
            {
                { "name", eventName },
                { "time", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
                { "priority", priority.ToString() },
                { "data", eventData ?? new JObject() },
            });
            if (queue.Count > MaxQueuedEvents)
            {
                queue.RemoveAt(LowestPriorityIndex());
            }
            if (priority == MetricsPriority.High || queue.Count >= batchSize || (DateTime.UtcNow - lastFlush).TotalSeconds >= flushSeconds)
            {
                Flush();
            }
            return true;
        }

        /// <summary>
        /// Sends the queued events that fit in one request, unless a request is still pending.
        /// </summary>
        static void Flush()
        {
            if (endpoint == null || queue.Count == 0 || endpoint.RequestPending)
            {
                return;
            }
            lastFlush = DateTime.UtcNow;
            var events = new JArray();
            var batch = new JObject { { "player_id", playerId }, { "device", device }, { "events", events } };
            int size = Encoding.UTF8.GetByteCount(batch.ToString(Formatting.None));
            var sent = new List<JObject>();
            while (queue.Count > 0)
            {
                int eventSize = Encoding.UTF8.GetByteCount(queue[0].ToString(Formatting.None)) + (sent.Count > 0 ? 1 : 0);
                if (size + eventSize > endpoint.MaximumDataSize)
                {
                    if (sent.Count > 0)
                    {
                        break;
                    }
                    // One event alone is too big for the endpoint: it can never be sent.
                    queue.RemoveAt(0);
                    continue;
                }
                size += eventSize;
                sent.Add(queue[0]);
                events.Add(queue[0]);
                queue.RemoveAt(0);
            }
            if (sent.Count == 0)
            {
                return;
            }
            string data = batch.ToString(Formatting.None);
            endpoint.send(data, error =>
            {
                if (error != null)
                {
                    queue.InsertRange(0, sent);
                    while (queue.Count > MaxQueuedEvents)
                    {
                        queue.RemoveAt(LowestPriorityIndex());
                    }
                }
            });
        }

        /// <summary>
        /// The oldest of the lowest priority events, dropped first when the queue is full.
        /// </summary>
        static int LowestPriorityIndex()
        {
            int index = 0;
            for (int i = 1; i < queue.Count; i++)
            {
                if (Rank(queue[i]) < Rank(queue[index]))
                {
                    index = i;
                }
            }
            return index;
        }

        static int Rank(JObject e)
        {
            return (int)Enum.Parse(typeof(MetricsPriority), (string)e["priority"]);
        }
    }
}
