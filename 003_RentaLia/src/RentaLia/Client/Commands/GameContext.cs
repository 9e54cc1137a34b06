/*
 * Hands the ExternalStateProcessor to commands; the parameterless constructor leaves ExternalState
 * null.
 */
namespace RentaLia.Client.Commands
{
    public class GameContext
    {
      public GameContext()
      {
      }

      public GameContext(ExternalStateProcessor externalState)
      {
         this.ExternalState = externalState;
      }

      public ExternalStateProcessor ExternalState { get; private set; }
    }
}
