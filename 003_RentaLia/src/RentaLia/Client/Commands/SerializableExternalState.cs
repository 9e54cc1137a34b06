/*
 * Serializable snapshot of external state: unprocessed and processing states as strings, plus a
 * last-received time.
 */
using RSG;
using System;
using RentaLia.Server.Commands.Shared;

namespace RentaLia.Client.Commands
{
    [Serializable]
    public class SerializableExternalState
    {
        public string unprocessedStates;
        public string processingStates;
        public long lastReceivedStateTime;
    }
}
