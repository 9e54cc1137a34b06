namespace RentaLia.Server.Commands
{
    /// <summary>
    /// Wire codes of the notifications the server sends.
    /// </summary>
    public enum ServerNotifications
    {
        SERVER_TIME_NOTIFY = 1001
    }
}
