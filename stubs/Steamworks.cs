// Stand-in for the Steam library (Steamworks, Steamworks.Data): a lobby is its id and its own data.
using System.Collections.Generic;

namespace Steamworks
{
    public enum Result { OK = 1 }

    public enum RoomEnter { DoesntExist }
}

namespace Steamworks.Data
{
    public struct Lobby(ulong id)
    {
        /// Shared by every copy of the lobby, as Steam keeps one lobby's data.
        private readonly Dictionary<string, string> _data = new();

        public ulong Id { get; } = id;

        public bool SetData(string key, string value)
        {
            _data[key] = value;
            return true;
        }

        public string GetData(string key) => _data.GetValueOrDefault(key, "");
    }
}
