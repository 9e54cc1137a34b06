namespace RentaLia.Server.Commands
{
    /// <summary>
    /// Wire codes of the game's commands; each equals the CommandCode of its command class.
    /// </summary>
    public enum ServerCommands
    {
        GET_SERVER_TIME = 1,
        SAVE_PLAYER_STATE = 2,
        LOAD_PLAYER_STATE = 3
    }
}
