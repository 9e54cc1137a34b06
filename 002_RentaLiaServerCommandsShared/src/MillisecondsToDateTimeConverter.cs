using System;
using Newtonsoft.Json;

namespace RentaLia.Server.JsonUtilities
{
    /// <summary>
    /// A DateTime on the wire is a JSON integer of milliseconds since 1970-01-01 UTC. Local times
    /// are converted to UTC first. Read values have DateTimeKind.Unspecified, since the client saves
    /// them with ToBinary and reads the result back as plain ticks.
    /// </summary>
    public class MillisecondsToDateTimeConverter : JsonConverter
    {
        static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var time = (DateTime)value;
            if (time.Kind == DateTimeKind.Local)
                time = time.ToUniversalTime();

            // DateTime.MinValue gives -62135596800000.
            writer.WriteValue((time.Ticks - Epoch.Ticks) / TimeSpan.TicksPerMillisecond);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            long milliseconds = Convert.ToInt64(reader.Value);
            return Epoch.AddTicks(milliseconds * TimeSpan.TicksPerMillisecond);
        }
    }
}
