using System;
using System.Collections.Generic;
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

            var back = CommandQueue.DeserializeQueue(Convert.ToBase64String(CommandQueue.SerializeQueue(queue)));

            Assert.IsType<CommandGetServerTime>(back.Dequeue());
            Assert.Equal("abc", Assert.IsType<CommandSavePlayerState>(back.Dequeue()).playerSaveState);
        }
    }
}
