/*
 * Base for server-pushed state items, identified only by Code and id. Equals and GetHashCode
 * ignore every other field, which lets ExternalStateProcessor skip items it already holds.
 * Accepting or rejecting stamps processedTime before calling the subclass hook.
 */
using System;
using RentaLia.Server.Commands.Shared;
using Newtonsoft.Json;

namespace RentaLia.Client.Commands
{
    public abstract class ExternalState : ICodedSerializable
    {
        public abstract int Code { get; }
        /// <summary>
        /// JsonProperty lets Json.NET fill these private setters when an item is decoded or
        /// restored.
        /// </summary>
        [JsonProperty]
        public ulong id { get; private set; }
        [JsonProperty]
        public DateTime? processedTime { get; private set; }

        protected ExternalState()
        {
        }

        public void AcceptInternal(GameContext context)
        {
            processedTime = DateTime.Now;
            Accept(context);
        }

        public void RejectInternal(GameContext context)
        {
            processedTime = DateTime.Now;
            Reject(context);
        }

        public override bool Equals(object obj)
        {
            var state = obj as ExternalState;

            if(state == null)
                return false;

            return state.Code == Code && state.id == id;
        }

        public override int GetHashCode()
        {
            int hash = 17;
            hash = (hash * 31) + Code.GetHashCode();
            hash = (hash * 31) + id.GetHashCode();

            return hash;
        }

        protected abstract void Accept(GameContext context);
        protected abstract void Reject(GameContext context);
    }
}
