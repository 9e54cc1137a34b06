using Xunit;

namespace RentaLia.Tests
{
    public class BootTests
    {
        [Fact]
        public void BootReachesTheReadyTitleScreenSignedInAndConnected()
        {
            using (var game = Game.Boot())
            {
                Assert.True(PlayerInventory.Instance.IsReadyToUse);
                Assert.True(Game.RunUntil(() => game.Server.PlayerIds.Count == 1), "never connected");
            }
        }
    }
}
