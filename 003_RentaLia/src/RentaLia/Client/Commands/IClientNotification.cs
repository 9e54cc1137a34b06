using RentaLia.Server.Commands.Shared;

namespace RentaLia.Client.Commands
{
    /// <summary>
    /// A notification the server pushes in a response; it is applied as soon as it is read.
    /// </summary>
    public interface IClientNotification : ICodedSerializable
    {
        void Process(GameContext context);
    }
}
