/*
 * Turns one immediate command into bytes for the server and handles the server's reply to it.
 * Create is the only way to build an instance: it serializes the command to JSON and wraps the
 * command's typed handling in a callback. serialize writes the code and JSON, and Process then
 * takes the HTTP reply, runs the server's notifications through CommandQueue, calls that callback
 * and settles the promise. A non-200 reply, or an error flag in the decoded response, ends as an
 * exception instead of a result.
 */
using RSG;
using System;
using System.IO;
using RentaLia.Server.Commands.Shared;
using Newtonsoft.Json;

namespace RentaLia.Client.Commands
{
    public class ImmediateCommandProcessor
    {
        /// <summary>
        /// Settled by Process or Reject; it carries no value, since the typed server result is
        /// handed to the command itself.
        /// </summary>
        Promise finishedPromise { get; set; }
        int commandCode { get; set; }
        string commandAsJson { get; set; }
        Action<ImmediateCommandProcessingResponse, GameContext> processAction { get; set; }

        ImmediateCommandProcessor(int commandCode, string commandAsJson, Action<ImmediateCommandProcessingResponse, GameContext> processingAction, Promise promise)
        {
            processAction = processingAction;
            this.commandCode = commandCode;
            this.commandAsJson = commandAsJson;
            finishedPromise = promise;
        }

        /// <summary>
        /// Layout is a 4-byte little-endian int followed by a length-prefixed UTF-8 string, e.g.
        /// code 5 with JSON {} gives 05 00 00 00, then 02, then the two characters, 7 bytes in all.
        /// </summary>
        public byte[] serialize()
        {
            using (var writeStream = new MemoryStream())
            {
                using (var binaryWriteStream = new BinaryWriter(writeStream))
                {
                    binaryWriteStream.Write(commandCode); // write this first, since in batches the server doesn't know this commands length yet.
                    binaryWriteStream.Write(commandAsJson);
                }
                return writeStream.ToArray();
            }
        }

        public void Reject(Exception e)
        {
            finishedPromise.Reject(e);
        }

        public void Process(UnityWebResponse response, GameContext context)
        {
            if (response.responseCode == 200)
            {
                var processingResponse = JsonConvert.DeserializeObject<ImmediateCommandProcessingResponse>(response.stringValue);
                
                // Notifications are applied before the command's callback, so client state they
                // change is already in place when it runs.
                CommandQueue.ProcessNotifications(processingResponse.NotificationCount, processingResponse.EncodedServerNotifications, context);
                processAction.Invoke(processingResponse, context); // this should actually set the promise value or whatever it needs to do, and may have possibly thrown an exception
                finishedPromise.Resolve ();
            }else{
                var e = new Exception("Error processing immediate command: " + response.responseCode + " (" + response.errorMessage + ")");
                finishedPromise.Reject (e );
                // Both rejects and throws, so promise handlers and the caller of Process each see
                // the failure.
                throw e;
            }
        }

        public static ImmediateCommandProcessor Create<T>(IClientImmediateCommand<T> command, Promise promise) where T : ICommandResponse
        {
            return new ImmediateCommandProcessor(command.Code, JsonConvert.SerializeObject(command), (ImmediateCommandProcessingResponse response, GameContext context) =>
            {
                if (response.IsError)
                {
                    var failResponse = JsonConvert.DeserializeObject<ErrorResponse>(response.Response);
                    
                    throw new Exception("Immediate command failed to process on the server: " + failResponse.message);
                }
                var serverResponse = JsonConvert.DeserializeObject<T>(response.Response);
                command.Process(serverResponse, context);
            }, promise);
        }
    }
}
