/*
 * Asset holding the game server switch and the game and auth server URLs.
 */
using UnityEngine;

namespace RentaLia.Client
{
    public class ServerOptions : ScriptableObject
    {
        public bool EnableGameServer;
        public string GameServerURL;
        public string AuthServerURL;
    }
}
