// Stand-in for the network library (LethalNetworkAPI, version 3 names), in one process that is the
// host: what is sent to the server reaches the server's handler from the local client, and what is
// sent to the clients reaches the local client's handler.
using System;
using Unity.Netcode;

namespace LethalNetworkAPI
{
    public sealed class LNetworkMessage<T>
    {
        private Action<T, ulong> _onServerReceived;
        private Action<T> _onClientReceived;

        public static LNetworkMessage<T> Connect(
            string identifier, Action<T, ulong> onServerReceived = null, Action<T> onClientReceived = null) =>
            new() { _onServerReceived = onServerReceived, _onClientReceived = onClientReceived };

        public void SendServer(T data) => _onServerReceived?.Invoke(data, NetworkManager.Singleton.LocalClientId);

        public void SendClients(T data) => _onClientReceived?.Invoke(data);
    }

    public sealed class LNetworkVariable<T>
    {
        private T _value;
        private bool _written;

        public static LNetworkVariable<T> Connect(string identifier, T offlineValue = default) =>
            new() { OfflineValue = offlineValue };

        public T OfflineValue { get; set; }

        /// The offline value until the host writes one.
        public T Value
        {
            get => _written ? _value : OfflineValue;
            set
            {
                _value = value;
                _written = true;
            }
        }
    }
}

namespace LethalNetworkAPI.Utils
{
    public static class LNetworkUtils
    {
        public static bool IsHostOrServer => NetworkManager.Singleton != null && NetworkManager.Singleton.IsHost;
    }
}
