/*
 * Queued command recording the player's accept or reject decision on one external state item.
 * Process applies that decision locally through the context's processor, and the serialized form
 * carries the item's code, id, flag and time.
 */
using System;
using Newtonsoft.Json;
using RentaLia.Server.Commands.Shared;

namespace RentaLia.Client.Commands
{
   [RegisterCommand((int)InternalClientCommands.PROCESS_EXTERNAL_STATE_COMMAND, "process_external_state")]
   public class ProcessExternalStateCommand : IClientAsyncCommand
   {
      public const int CommandCode = (int)InternalClientCommands.PROCESS_EXTERNAL_STATE_COMMAND;

      /// <summary>
      /// JsonIgnore keeps the item out of the JSON, so an instance read back from a saved queue has
      /// no state.
      /// </summary>
      [JsonIgnore]
      private ExternalState state;

      public ProcessExternalStateCommand(ExternalState state, bool accepted)
      {
         CommandTime = DateTime.Now;
         this.state = state;
         this.accepted = accepted;
         this.externalStateCode = state.Code;
         this.externalStateID = state.id;
      }

      public ProcessExternalStateCommand()
      {
      }

      public void Process(GameContext context)
      {
         if (accepted)
         {
            context.ExternalState.Accept(state, context);
         }
         else
         {
            context.ExternalState.Reject(state, context);
         }
      }

      public ValidationCode Validate(GameContext context)
      {
         // Always succeeds, so Execute always processes and queues this command.
         return ValidationCodes.SUCCESS;
      }

      public int Code { get { return CommandCode; } }
      public DateTime CommandTime { get; private set; }
      public int externalStateCode { get; private set; }
      public ulong externalStateID { get; private set; }
      public bool accepted { get; private set; }
   }
}
