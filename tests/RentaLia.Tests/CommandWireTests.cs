/*
 * Checks the wire format of client commands: a queue written and read back through Base64 keeps
 * the command types, their order and their fields. A hand-built notification batch (a code, then a
 * JSON body) is also handed to the processor without an error being logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RentaLia.Client.Commands;
using Xunit;

namespace RentaLia.Tests
{
    public class CommandWireTests
    {
        [Fact]
        public void SavedQueueReadsBackWithItsCommandsInOrder()
        {
            var queue = new Queue<IClientAsyncCommand>();
            queue.Enqueue(new CommandGetServerTime());
            queue.Enqueue(new CommandSavePlayerState { playerSaveState = "abc" });

            // SerializeQueue yields bytes, while DeserializeQueue takes Base64 text, so the round
            // trip goes through Convert.
            var back = CommandQueue.DeserializeQueue(Convert.ToBase64String(CommandQueue.SerializeQueue(queue)));

            Assert.IsType<CommandGetServerTime>(back.Dequeue());
            Assert.Equal("abc", Assert.IsType<CommandSavePlayerState>(back.Dequeue()).playerSaveState);
        }

        [Fact]
        public void ABatchSayingExternalStatesArrivedHandsTheirListToTheProcessor()
        {
            var batch = new MemoryStream();
            using (var writer = new BinaryWriter(batch))
            {
                // BinaryWriter writes the code first, then the JSON as a length-prefixed string.
                // The field holds four zero bytes, the Int32 0, in Base64.
                writer.Write(ExternalStateReceivedNotification.NotificationCode);
                writer.Write("{\"serializedExternalStates\":\"" + Convert.ToBase64String(BitConverter.GetBytes(0)) + "\"}");
            }
            using (var logs = new Game.Logs())
            {
                CommandQueue.ProcessNotifications(1, Convert.ToBase64String(batch.ToArray()), new GameContext(new ExternalStateProcessor()));
                // The test passes when the processing logs no error.
                Assert.False(logs.Has("Error processing notifications"));
            }
        }
    }
}
