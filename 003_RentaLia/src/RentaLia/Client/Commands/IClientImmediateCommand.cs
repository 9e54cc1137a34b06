using RentaLia.Server.Commands.Shared;

namespace RentaLia.Client.Commands
{
    /// <summary>
    /// A command sent on its own that waits for the server's answer; Process runs only with a
    /// successful response of type T.
    /// </summary>
    public interface IClientImmediateCommand<T> : ICommand where T : ICommandResponse
    {
        ValidationCode Validate(GameContext context);

        void Process(T response, GameContext context);
    }
}
