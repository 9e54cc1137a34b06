/*
 * Client notification registered under code 1001. It carries a server time, converted from
 * milliseconds by a JSON converter, and hands that time to WCGameServer when processed.
 */
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using RentaLia.Server.JsonUtilities;
using Newtonsoft.Json;
using System;

[RegisterNotification(CommandCode)]
public class WCServerTimeNotify : IClientNotification
{
    public const int CommandCode = 1001;

    [JsonProperty]
    [JsonConverter(typeof(MillisecondsToDateTimeConverter))]
    public DateTime wcServerTime;

    #region IClientNotification implementation

    public void Process(GameContext context)
    {
        WCGameServer.Instance.UpdatedServerTime(wcServerTime);
    }

    public int Code { get { return CommandCode; } }

    #endregion
}
