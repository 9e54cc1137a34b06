namespace RentaLia.Server.Commands.Shared
{
    /// <summary>
    /// Codes of the built-in external state notifications, matching their NotificationCode
    /// constants.
    /// </summary>
    public enum InternalClientNotifications
    {
        EXTERNAL_STATE_RECEIVED_NOTIFICATION = -1,
        EXTERNAL_STATE_PROCESSED_NOTIFICATION = -2
    }
}
