using RentaLia.Server.Commands.Shared;

namespace RentaLia.Client.Commands
{
    /// <summary>
    /// A command that is validated and applied locally at once, then sent to the server in a
    /// batch by the CommandQueue.
    /// </summary>
    public interface IClientAsyncCommand : ICommand
    {
        ValidationCode Validate(GameContext context);

        void Process(GameContext context);
    }
}
