using RentaLia.Server.Commands.Shared;
using Newtonsoft.Json;

namespace RentaLia.Client.Commands
{
    /// <summary>
    /// Server notification saying an external state was handled, so the client drops it from its
    /// local set.
    /// </summary>
    [RegisterNotification(ExternalStateProcessedNotification.NotificationCode)]
    public class ExternalStateProcessedNotification : IClientNotification
    {
        /// <summary>
        /// Negative codes seem to be reserved for these built-in external state notifications.
        /// </summary>
        public const int NotificationCode = -2;

        [JsonProperty]
        public int externalStateCode { get; private set; }
        [JsonProperty]
        public ulong externalStateID { get; private set; }

        public ExternalStateProcessedNotification()
        {
        }

        public void Process(GameContext context)
        {
            context.ExternalState.RemoveState(externalStateCode, externalStateID);
        }

        public int Code => NotificationCode;
    }

    // this is how the client polls for any new external states that game might want to process after an other event has caused some change in external state that the game might be interested in, the gameserver can return a channels state update, and if it matches with what the client is watching for the client will poll for the actual state the server sends back in this case, actual game state isn't stored directly in the channel state
    [RegisterNotification(ExternalStateReceivedNotification.NotificationCode)]
    public class ExternalStateReceivedNotification : IClientNotification
    {
        public const int NotificationCode = -1;

        [JsonProperty]
        public string serializedExternalStates { get; private set; }

        public ExternalStateReceivedNotification()
        {
        }

        public void Process(GameContext context)
        {
            context.ExternalState.ReceiveStates(serializedExternalStates);
        }

        public int Code => NotificationCode;
    }
}
