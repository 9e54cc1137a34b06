/*
 * Serializable snapshot of a command queue: a processing flag plus sent and pending commands as
 * strings.
 */
using RSG;
using System;
using RentaLia.Server.Commands.Shared;
using Newtonsoft.Json;

namespace RentaLia.Client.Commands
{
    [Serializable]
    public class SerializableCommandQueue
    {
        public bool currentlyProcessing;
        public string sentCommands; 
        public string pendingcommands;
    }
}
