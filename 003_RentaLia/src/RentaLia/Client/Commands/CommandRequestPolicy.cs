using System;

namespace RentaLia.Client.Commands
{
    public class CommandRequestPolicy
    {
        public TimeSpan TimeBetweenRequests;
        public int MaximumFailuresBeforeCatastrophicError;

        // Called when we screw up enough that the server never gets any commands - we should kill apps
        public Action RepeatedNetworkErrorCallback;

        // Called when we screw up enough that the server just rejects us indefinitely
        public Action ProcessingErrorCallback;
    }
}
