using Newtonsoft.Json;

namespace RentaLia.Server.Commands.Shared
{
    // The result of executing a command.
    public class ErrorResponse : ICommandResponse
    {
        /// <summary>
        /// Lower-case name is serialized as is, so clients read the key "message".
        /// </summary>
        public string message { get; private set; }

        /// <summary>
        /// Passing this to ImmediateCommandProcessingResponse sets IsError to true.
        /// </summary>
        public ErrorResponse(string message)
        {
            this.message = message;
        }
    }
}
