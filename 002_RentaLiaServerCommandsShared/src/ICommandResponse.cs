namespace RentaLia.Server.Commands.Shared
{
    /// <summary>
    /// Marks a type the server returns as the answer to an immediate command, serialized into
    /// ImmediateCommandProcessingResponse.Response.
    /// </summary>
    public interface ICommandResponse
    {
    }
}
