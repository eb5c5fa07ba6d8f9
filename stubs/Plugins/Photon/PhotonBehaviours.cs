// Stand-in for PUN 1's Photon.MonoBehaviour and Photon.PunBehaviour: the photonView shortcut and the overridable callbacks.
using ExitGames.Client.Photon;

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    public class PunBehaviour : MonoBehaviour
    {
        /// <summary>
        /// PUN 1 also has OnConnectedToMaster, OnCreatedRoom, OnLeftRoom and more; this stub lacks
        /// them, so overriding one won't compile.
        /// </summary>
        public virtual void OnConnectedToPhoton() { }
        public virtual void OnDisconnectedFromPhoton() { }
        public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
        public virtual void OnConnectionFail(DisconnectCause cause) { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnLeftLobby() { }
        public virtual void OnReceivedRoomListUpdate() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
        public virtual void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) { }
        public virtual void OnOwnershipTransfered(object[] viewAndPlayers) { }
        public virtual void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged) { }
    }
}
