namespace RentaLia.Server.Commands.Shared
{
    /// <summary>
    /// Codes of commands the client creates for itself; negative so they never clash with the
    /// server's commands.
    /// </summary>
    public enum InternalClientCommands
    {
        PROCESS_EXTERNAL_STATE_COMMAND = -1
    }
}
