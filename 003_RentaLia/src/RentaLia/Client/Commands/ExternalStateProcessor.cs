/*
 * Tracks server-pushed state items in two lists: unprocessed items waiting for a decision, and
 * processing items already accepted or rejected locally. ReceiveStates decodes a Base64 batch and
 * appends only the items not already held. Accept and Reject run the item's hook and move it to
 * the processing list, and RemoveState drops it from there. Items are decoded through a static
 * code-to-deserializer table filled by reflection. Serialize and DeserializeStates share one
 * count-prefixed format, so both lists and the last receive time survive a restart.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using RentaLia.Server.Commands.Shared;

namespace RentaLia.Client.Commands
{
   public class ExternalStateProcessor
   {
      private static Dictionary<int, Func<BinaryReader, ExternalState>> deserializers = new Dictionary<int, Func<BinaryReader, ExternalState>>();

      /// <summary>
      /// Scans every type in every loaded assembly for RegisterExternalStateAttribute and calls the
      /// generic RegisterExternalState through reflection. A duplicate code, or a marked type that
      /// is not a concrete ExternalState with a parameterless constructor, throws here, which
      /// surfaces as a TypeInitializationException on first use of the class.
      /// </summary>
      static ExternalStateProcessor()
      {
         var methodInfo = typeof(ExternalStateProcessor).GetMethod("RegisterExternalState");

         // find all classes with attribute registered external state
         foreach (var type in AppDomain.CurrentDomain.GetAssemblies().SelectMany(x => x.GetTypes()))
         {
            foreach (object attr in type.GetCustomAttributes(false))
            {
               var registerExternalAttr = attr as RegisterExternalStateAttribute;
               if (registerExternalAttr != null)
               {
                  methodInfo.MakeGenericMethod(new Type[] { type }).Invoke(null, new object[] { registerExternalAttr.ExternalStateCode });
               }
            }
         }
      }

      /// <summary>
      /// Saved state replaces the empty lists, and the time is restored from the DateTime.ToBinary
      /// value that Serialize writes.
      /// </summary>
      public ExternalStateProcessor(SerializableExternalState savedState = null)
      {
         unprocessedState = new List<ExternalState>();
         processingState = new List<ExternalState>();
         lastReceivedStateTime = DateTime.MinValue;

         if (savedState != null)
         {
            unprocessedState = DeserializeStates(savedState.unprocessedStates);
            processingState = DeserializeStates(savedState.processingStates);
            lastReceivedStateTime = DateTime.FromBinary(savedState.lastReceivedStateTime);
         }
      }

      public static void RegisterExternalState<T>(int code) where T : ExternalState, new()
      {
         if (deserializers.ContainsKey(code))
            throw new System.Exception(string.Format("{0} can't be registered with code {1} because there is already an external state type with that code!", typeof(T).Name, code));

         deserializers[code] = (BinaryReader reader) => JsonConvert.DeserializeObject<T>(reader.ReadString());
      }

      public event System.Action NewStateReceived;
      public DateTime lastReceivedStateTime { get; private set; }

      private List<ExternalState> unprocessedState { get; set; }
      private List<ExternalState> processingState { get; set; }

      public List<T> GetStatesOfType<T>() where T : ExternalState
      {
         return unprocessedState.Select(x => x as T).Where(x => x != null).ToList();
      }

      public List<T> GetProcessingStatesOfType<T>() where T : ExternalState
      {
         return processingState.Select(x => x as T).Where(x => x != null).ToList();
      }

      /// <summary>
      /// The receive time is stamped even when nothing is new. Except compares by Code and id, so
      /// held items are skipped and repeats inside the batch collapse. For example, holding (1,7)
      /// and receiving (1,7) and (1,8) adds only (1,8) and raises NewStateReceived once.
      /// </summary>
      public void ReceiveStates(string encodedStates)
      {
         lastReceivedStateTime = DateTime.Now;
         var states = DeserializeStates(encodedStates);
         var newStates = states.Except(unprocessedState).Except(processingState);

         if (newStates.Any())
         {
            unprocessedState.AddRange(newStates);
            if (this.NewStateReceived != null)
               this.NewStateReceived();
         }
      }

      /// <summary>
      /// Only the processing list is searched; an item still awaiting a decision stays.
      /// </summary>
      public void RemoveState(int code, ulong id)
      {
         processingState.RemoveAll(x => x.Code == code && x.id == id);
      }

      /// <summary>
      /// The item's hook runs before it moves lists, so a throwing hook leaves it unprocessed.
      /// </summary>
      public void Accept<T>(T state, GameContext context) where T : ExternalState
      {
         state.AcceptInternal(context);
         process(state, true);
      }

      public void Reject<T>(T state, GameContext context) where T : ExternalState
      {
         state.RejectInternal(context);
         process(state, false);
      }

      public SerializableExternalState Serialize()
      {
         return new SerializableExternalState
         {
            unprocessedStates = serializeStates(unprocessedState),
            processingStates = serializeStates(processingState),
            lastReceivedStateTime = lastReceivedStateTime.ToBinary()
         };
      }

      /// <summary>
      /// Reads an Int32 count, then for each item an Int32 code and a length-prefixed JSON string.
      /// An unregistered code throws, so one unknown item fails the whole batch.
      /// </summary>
      public List<ExternalState> DeserializeStates(string serializeStates)
      {
         using (MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(serializeStates)))
         {
            using (BinaryReader reader = new BinaryReader(memoryStream))
            {
               int count = reader.ReadInt32();
               var resultState = new List<ExternalState>(count);

               for (int i = 0; i < count; ++i)
                  resultState.Add(ReadExternalState(reader));

               return resultState;
            }
         }
      }

      private void process(ExternalState state, bool accepted)
      {
         // Remove matches by Code and id, so an equal but separate instance still clears the held
         // item.
         unprocessedState.Remove(state);
         processingState.Add(state);
      }

      private string serializeStates(List<ExternalState> states)
      {
         using (MemoryStream memoryStream = new MemoryStream())
         {
            using (BinaryWriter writer = new BinaryWriter(memoryStream))
            {
               writer.Write(states.Count);
               foreach (var state in states)
               {
                  writer.Write(state.Code);
                  writer.Write(JsonConvert.SerializeObject(state));
               }
            }

            return Convert.ToBase64String(memoryStream.ToArray());
         }
      }

      private ExternalState ReadExternalState(BinaryReader reader)
      {
         int code = reader.ReadInt32();
         Func<BinaryReader, ExternalState> deserializer;
         if (deserializers.TryGetValue(code, out deserializer))
         {
            var response = deserializer.Invoke(reader);

            var postProcessor = response as IDeserializationPostProcessor;
            if (postProcessor != null)
            {
               postProcessor.PostProcess();
            }

            return response;
         }
         throw new ArgumentException("Invalid command code: " + code);
      }
   }
}
