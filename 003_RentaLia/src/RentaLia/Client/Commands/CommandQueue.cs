using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using RSG;
using UnityEngine;
using Newtonsoft.Json;
using RentaLia.Server.Commands.Shared;

namespace RentaLia.Client.Commands
{
   /// <summary>
   /// Commands are validated and applied locally at once, then batched to the server; the promise
   /// for each command follows it from the pending queue to the sent queue.
   /// </summary>
   public class CommandQueue
   {
      // A comand queue is either sending or processing its queue,
      // but not both at the same time.
      private bool currentlyProcessing = false;

      // If this is true we should stop yielding and kick off another
      // iteration of the processing queue
      private bool shouldProcessAgain = false;

      // This is the time between sending commands, as well as the policy for how many failures before we freak out,
      // and what to do when we hit those limits
      private CommandRequestPolicy policy;
      private ImmediateCommandProcessor immediateCommandProcessor;
      private GameContext context;

      private GameServer server;
      private string immediateProcessingEndpoint;
      private string processingEndpoint;
      private bool processingStarted = false;

      // This is a FIFO queue. It is THE queue of commands.
      private Queue<IClientAsyncCommand> sentCommands = new Queue<IClientAsyncCommand>();
      /// <summary>
      /// Kept parallel to sentCommands, one promise per command in the same order, except after
      /// restoring saved state, when commands come back without promises.
      /// </summary>
      private Queue<Promise> sentPromises = new Queue<Promise>();

      // When the player requests a command, it gets stuck in here first.
      private Queue<IClientAsyncCommand> pendingCommands = new Queue<IClientAsyncCommand>();
      private Queue<Promise> pendingPromises = new Queue<Promise>();

      /// <summary>
      /// Filling the deserializer tables before any instance exists means a saved queue can be
      /// decoded in the constructor.
      /// </summary>
      static CommandQueue()
      {
         CommandRegister.Register();
      }

      public DateTime FailingRequestsStartTime { get; private set; }
      public int ConsecutiveFailedRequestCount { get; private set; }
      public event Action RequestStarted;
      public event Action RequestSucceeded;
      public event Action<int, DateTime, Exception> RequestFailed;

      public bool IsPerformingImmediateCommand { get { return immediateCommandProcessor != null; } }

      public CommandQueue(GameServer server, CommandRequestPolicy requestPolicy, string processingEndpoint, string immediateProcessingEndpoint, GameContext context, SerializableCommandQueue savedState = null)
      {
         if (server == null)
            throw new System.ArgumentNullException("server");

         if (requestPolicy == null)
            throw new System.ArgumentNullException("requestPolicy");

         this.server = server;
         this.processingEndpoint = processingEndpoint;
         this.immediateProcessingEndpoint = immediateProcessingEndpoint;
         this.context = context;
         policy = requestPolicy;

         ConsecutiveFailedRequestCount = 0;
         // MaxValue marks that no failure streak is running; process() stamps the real start when
         // the count is zero.
         FailingRequestsStartTime = DateTime.MaxValue;

         if (savedState != null)
         {
            // A restored true flag keeps the timer from sending the new pending batch until the
            // restored sent batch has been answered.
            currentlyProcessing = savedState.currentlyProcessing;
            // Restored commands get no promises, which is why the response handler subtracts the
            // command/promise count difference.
            sentCommands = DeserializeQueue(savedState.sentCommands);
            pendingCommands = DeserializeQueue(savedState.pendingcommands);
         }
      }

      public static void RegisterCommand<T>(int code) where T : IClientAsyncCommand, new()
      {
         if (commandDeserializers.ContainsKey(code))
            throw new System.Exception(string.Format("{0} can't be registered with code {1} because there is already a command with that code!", typeof(T).Name, code));

         // Each command entry is its int code followed by a length-prefixed JSON string, matching
         // SerializeQueue.
         commandDeserializers[code] = (BinaryReader reader) => JsonConvert.DeserializeObject<T>(reader.ReadString());
      }

      public static void RegisterNotification<T>(int code) where T : IClientNotification, new()
      {
         if (notificationDeserializers.ContainsKey(code))
            throw new System.Exception(string.Format("{0} can't be registered with code {1} because there is already a notification with that code!", typeof(T).Name, code));

         notificationDeserializers[code] = (BinaryReader reader) => JsonConvert.DeserializeObject<T>(reader.ReadString());
      }

      public IEnumerator StartProcessing()
      {
         // A second call yields nothing and ends, so only one timer loop runs per queue.
         if (!processingStarted)
         {
            processingStarted = true;

            // If we have sent commands from a previous execution, send them when we start up again
            if (sentCommands.Count > 0)
               sendRequest();

            // Cleared only by handleNetworkError after too many failures; the loop then exits
            // after its current wait.
            while (processingStarted)
            {
               yield return new WaitForSeconds((float)policy.TimeBetweenRequests.TotalSeconds);
               process();
            }
         }
      }

      // This is the main call we make when we want to process a new command. It should be pretty breezy and core,
      // which is one of the reasons why we stick it in a queue to process somewhere else at a slower clip.
      public ExecutionResult Execute(IClientAsyncCommand command, bool sendQueue = false)
      {
         // While an immediate command waits, no other command may run, so its response is applied
         // against unchanged local state.
         if (immediateCommandProcessor != null)
            throw new System.Exception("No commands can be executed until the current immediate command processes a response!");

         Promise deferred = new Promise();
         var validationCode = command.Validate(context);

         if (validationCode.ShouldProcessCommand)
         {
            // Local state changes before the server has seen the command; a later rejection does
            // not undo it.
            command.Process(context);

            // Pop the command in the queue
            pendingCommands.Enqueue(command);
            pendingPromises.Enqueue(deferred);

            // Cool beans, tell the server to process now and give us a lot of dough!
            if (sendQueue)
            {
               shouldProcessAgain = true;
               process();
            }
         }
         else
         {
            Debug.LogFormat("Invalid command: {0} - {1}", validationCode.Name, command);
         }

         // An invalid command still returns a promise, but it is never resolved or rejected.
         return new ExecutionResult(validationCode, deferred);
      }

      public ExecutionResult Execute<T>(IClientImmediateCommand<T> command) where T : ICommandResponse, new()
      {
         if (immediateCommandProcessor != null)
            throw new System.Exception("No commands can be executed until the current immediate command processes a response!");

         Promise deferred = new Promise();
         var validationCode = command.Validate(context);

         if (validationCode.ShouldProcessCommand)
         {
            // Nothing is queued here; process() sends the immediate request when idle, otherwise
            // finishProcessing picks it up.
            immediateCommandProcessor = ImmediateCommandProcessor.Create(command, deferred);

            // Cool beans, tell the server to process now and give us a lot of dough!
            process();
         }
         else
         {
            Debug.LogFormat("Invalid immeditate command: {0} - {1}", validationCode.Name, command);
         }

         return new ExecutionResult(validationCode, deferred);
      }

      public SerializableCommandQueue Serialize()
      {
         // The commands that have been sent when we re-open the game need to be processed again when we open the app, so set
         // processing to false. Note that this is only for commands that the server hasn't processed yet! The next processing
         // cycle will handle the commands we haven't processed yet 
         bool currentlyProcessingFlag = currentlyProcessing && immediateCommandProcessor == null;

         return new SerializableCommandQueue
         {
            currentlyProcessing = currentlyProcessingFlag,
            pendingcommands = Convert.ToBase64String(SerializeQueue(pendingCommands)),
            sentCommands = Convert.ToBase64String(SerializeQueue(sentCommands))
         };
      }

      // Watch for commands sitting in our queue. If they're there, send a mailman out
      // to see how much our terrible code penalizes us (HTTP status).
      private void process()
      {
         if (!currentlyProcessing)
         {
            if (pendingCommands.Count > 0 || immediateCommandProcessor != null)
            {
               // Set before sending so that only an Execute call made during this request asks for
               // another pass.
               shouldProcessAgain = false;
               if (ConsecutiveFailedRequestCount == 0)
                  FailingRequestsStartTime = DateTime.Now;

               if (pendingCommands.Count > 0)
               {
                  // Swapping instead of copying leaves the now empty sent queue as the new pending
                  // queue, so commands made during the request start a new batch.
                  SwapQueues(ref pendingCommands, ref sentCommands);
                  SwapQueues(ref pendingPromises, ref sentPromises);
                  sendRequest();
               }
               else
               {
                  // Batched commands go first; an immediate command waits until the pending queue
                  // is empty.
                  sendImmediateRequest();
               }
            }
         }
      }

      // POST them commands, so somebody else can worry about them too
      private void sendRequest()
      {
         currentlyProcessing = true;
         if (RequestStarted != null)
            RequestStarted();

         server.PostWithAuthRetry(processingEndpoint, SerializeQueue(sentCommands))
         .Catch(handleNetworkError)
         .Then((UnityWebResponse response) =>
         {
            handleServerResponse(response);
         });
      }

      private void sendImmediateRequest()
      {
         currentlyProcessing = true;
         if (RequestStarted != null)
            RequestStarted();

         server.PostWithAuthRetry(immediateProcessingEndpoint, immediateCommandProcessor.serialize())
         .Catch(handleNetworkError)
         .Then((UnityWebResponse response) =>
         {
            handleImmediateServerResponse(response);
         });
      }

      public static byte[] SerializeQueue(Queue<IClientAsyncCommand> commands)
      {
         using (MemoryStream memoryStream = new MemoryStream())
         {
            using (BinaryWriter writer = new BinaryWriter(memoryStream))
            {
               // Layout: Int32 count, then per command an Int32 code and a length-prefixed JSON
               // string.
               writer.Write(commands.Count);

               foreach (IClientAsyncCommand command in commands)
               {
                  writer.Write(command.Code);
                  writer.Write(JsonConvert.SerializeObject(command));
               }
            }

            return memoryStream.ToArray();
         }
      }

      public static Queue<IClientAsyncCommand> DeserializeQueue(string serializedQueue)
      {
         using (BinaryReader reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(serializedQueue))))
         {
            // An empty or truncated string throws here; nothing in this method catches it.
            int count = reader.ReadInt32();
            var commandQueue = new Queue<IClientAsyncCommand>(count);

            for (int i = 0; i < count; ++i)
               commandQueue.Enqueue(ReadCommand(reader));

            return commandQueue;
         }
      }

      public static void ProcessNotifications(int count, string encodedServerNotifications, GameContext context)
      {
         try
         {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(encodedServerNotifications))))
            {
               for (int i = 0; i < count; ++i)
               {
                  int code = reader.ReadInt32();
                  Func<BinaryReader, IClientNotification> deserializer;
                  // An unknown code ends the loop, because the size of its data is unknown;
                  // notifications already processed stay applied.
                  if (notificationDeserializers.TryGetValue(code, out deserializer))
                  {
                     var response = deserializer.Invoke(reader);
                     response.Process(context);
                  }
                  else
                  {
                     throw new ArgumentException("Invalid notification code: " + code);
                  }
               }
            }
         }
         catch (Exception e)
         {
            Debug.LogError("Error processing notifications");
            Debug.LogException(e);
         }
      }

      // Be responsible. It's important that we check to see
      // if the request failed on our side or the network interferred.
      // When things go wrong, we put the commands back in the queue to try again.
      private void handleNetworkError(Exception e)
      {
         ConsecutiveFailedRequestCount++;
         if (RequestFailed != null)
            RequestFailed(ConsecutiveFailedRequestCount, FailingRequestsStartTime, e);
         // At the limit the timer loop stops and the sent batch stays queued, with
         // currentlyProcessing still true.
         if (ConsecutiveFailedRequestCount >= policy.MaximumFailuresBeforeCatastrophicError)
         {
            // Man, this is a super serious error
            processingStarted = false;
            if (policy.RepeatedNetworkErrorCallback != null)
               policy.RepeatedNetworkErrorCallback();
         }
         else
         {
            // We need to try and re-queue the pending commands as well as the queued commands
            if (sentCommands.Count > 0)
            {
               foreach (var command in pendingCommands)
                  sentCommands.Enqueue(command);
               foreach (var promise in pendingPromises)
                  sentPromises.Enqueue(promise);

               SwapQueues(ref sentCommands, ref pendingCommands);
               SwapQueues(ref sentPromises, ref pendingPromises);
            }

            finishProcessing();
         }
      }

      private void handleServerResponse(UnityWebResponse response)
      {
         try
         {
            if (response.responseCode == 200)
            {
               var serverResponse = JsonConvert.DeserializeObject<AsyncCommandProcessingResponse>(response.stringValue);
               ProcessNotifications(serverResponse.NotificationCount, serverResponse.EncodedServerNotifications, context);

               // Sweet, we actually got a response and it was valid
               // Now let's kill whatever commands were processed by the server
               long processedWithPromises = (long)serverResponse.ProcessedCommandsCount - (sentCommands.Count - sentPromises.Count);
               for (int i = 0; i < processedWithPromises; ++i)
                  sentPromises.Dequeue().Resolve();

               // Yo our commands weren't processed, so we need to find out what went wrong!
               if (sentPromises.Count > 0)
               {
                  var error = new Exception("Not all commands were processed!");
                  finishFailedProcessing(error);
                  return;
               }

               // All seems well.
               ConsecutiveFailedRequestCount = 0;

               if (RequestSucceeded != null)
                  RequestSucceeded();

               finishProcessing();
            }
            else
            {
               var exception = new Exception("Error processing commands: " + response.responseCode + " (" + response.errorMessage + ")");
               finishFailedProcessing(exception);
            }
         }
         catch (Exception e)
         {
            // RIP in peace
            finishFailedProcessing(e);
         }
      }

      private void handleImmediateServerResponse(UnityWebResponse response)
      {
         try
         {
            immediateCommandProcessor.Process(response, context);
            // Cleared only after Process succeeds; on an exception finishFailedProcessing rejects
            // it instead.
            immediateCommandProcessor = null;

            // All seems well.
            ConsecutiveFailedRequestCount = 0;

            if (RequestSucceeded != null)
               RequestSucceeded();

            finishProcessing();
         }
         catch (Exception e)
         {
            finishFailedProcessing(e);
         }
      }

      private void finishProcessing()
      {
         sentCommands.Clear();
         sentPromises.Clear();
         currentlyProcessing = false;
         // An immediate command or an Execute with sendQueue set during the request is sent now
         // instead of waiting for the timer.
         if (immediateCommandProcessor != null || shouldProcessAgain)
            process();
      }

      private void finishFailedProcessing(Exception e)
      {
         // The sent batch was not processed, so its promises are rejected too. Pending commands
         // were already applied locally; they are dropped without being sent.
         RejectPromiseQueue(sentPromises, e);
         pendingCommands.Clear();
         RejectPromiseQueue(pendingPromises, e);

         if (immediateCommandProcessor != null)
         {
            immediateCommandProcessor.Reject(e);
            immediateCommandProcessor = null;
         }

         Debug.Log("WWWWWWWWW e=" + e.Message + "\n" + e.StackTrace);

         if (policy.ProcessingErrorCallback != null)
            policy.ProcessingErrorCallback();

         finishProcessing();
      }

      private static IClientAsyncCommand ReadCommand(BinaryReader reader)
      {
         int code = reader.ReadInt32();
         Func<BinaryReader, IClientAsyncCommand> deserializer;
         if (commandDeserializers.TryGetValue(code, out deserializer))
         {
            var response = deserializer.Invoke(reader);

            var postProcessor = response as IDeserializationPostProcessor;
            if (postProcessor != null)
               postProcessor.PostProcess();

            return response;
         }
         throw new ArgumentException("Invalid command code: " + code);
      }

      private static void RejectPromiseQueue(Queue<Promise> promises, Exception e)
      {
         while (promises.Count > 0)
            promises.Dequeue().Reject(e);
      }

      /// <summary>
      /// Swaps the references held by the two fields, not their contents.
      /// </summary>
      private static void SwapQueues<T>(ref Queue<T> a, ref Queue<T> b)
      {
         var c = a;
         a = b;
         b = c;
      }

      private static Dictionary<int, Func<BinaryReader, IClientAsyncCommand>> commandDeserializers = new Dictionary<int, Func<BinaryReader, IClientAsyncCommand>>();
      private static Dictionary<int, Func<BinaryReader, IClientNotification>> notificationDeserializers = new Dictionary<int, Func<BinaryReader, IClientNotification>>();

   }
}
