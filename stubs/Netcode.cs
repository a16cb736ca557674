// Stand-in for Unity.Netcode: one process that is the host or plays a client; nothing is sent.
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }

        public NetworkConfig NetworkConfig { get; } = new NetworkConfig();

        public ulong LocalClientId { get; set; }

        public bool IsHost { get; set; }

        private void Awake() => Singleton = this;

        public struct ConnectionApprovalRequest
        {
            public byte[] Payload;
            public ulong ClientNetworkId;
        }

        public class ConnectionApprovalResponse
        {
            public bool Approved;
            public string Reason;
        }
    }

    public class NetworkConfig
    {
        public byte[] ConnectionData = [];
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Settable by anyone here; in Netcode the library sets it from object ownership.
        /// </summary>
        public bool IsOwner { get; set; }
    }
}
