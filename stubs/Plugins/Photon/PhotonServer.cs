// Host-facing in-process stand-in of the Photon cloud (not PUN API): rooms, simulated remote clients, the sent-RPC record and PUN's deferred callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityToolbag;

public class SentRpc
{
    public int ViewID;
    public string Method;
    public PhotonTargets? Target;
    public PhotonPlayer Player;
    public object[] Args;
}

public static class PhotonServer
{
    internal static readonly List<Room> Rooms = new List<Room>();
    private static readonly Queue<(int frame, Action action)> _pending = new Queue<(int, Action)>();
    private static readonly Dictionary<(Type, string), MethodInfo> _callbacks = new Dictionary<(Type, string), MethodInfo>();

    public static List<SentRpc> SentRpcs { get; } = new List<SentRpc>();

    public static string Region { get; internal set; }

    #region Host controls

    public static void Reset()
    {
        Rooms.Clear();
        _pending.Clear();
        SentRpcs.Clear();
        Region = null;
        PhotonNetwork.Reset();
    }

    public static RoomInfo AddRoom(string name, Hashtable customProperties, int maxPlayers, int playerCount = 1)
    {
        var room = new Room { Name = name, MaxPlayers = maxPlayers };
        MergeProperties(room.CustomProperties, customProperties);
        for (int i = 0; i < playerCount; i++)
        {
            room.Join(NewRemote("Player" + (i + 1)));
        }
        Rooms.Add(room);
        if (PhotonNetwork.connectionStateDetailed == ClientState.JoinedLobby)
        {
            Send("OnReceivedRoomListUpdate");
        }
        return room;
    }

    public static PhotonPlayer AddRemotePlayer(string nickName)
    {
        var player = PhotonNetwork.room.Join(NewRemote(nickName));
        Send("OnPhotonPlayerConnected", player);
        return player;
    }

    public static void RemoveRemotePlayer(PhotonPlayer player)
    {
        var master = PhotonNetwork.room.Leave(player);
        Send("OnPhotonPlayerDisconnected", player);
        if (master != null)
        {
            Send("OnMasterClientSwitched", master);
        }
    }

    public static void SetRemotePlayerProperties(PhotonPlayer player, Hashtable props) => player.SetCustomProperties(props);

    public static void DropConnection()
    {
        PhotonNetwork.Drop();
        Send("OnConnectionFail", DisconnectCause.DisconnectByServerTimeout);
        Send("OnDisconnectedFromPhoton");
    }

    // A remote owner's stream arrives: the view's components read the values in order.
    public static void Serialize(PhotonView view, params object[] values)
    {
        Post(() =>
        {
            if (view != null)
            {
                Observe(view, new PhotonStream(false, values));
            }
        });
    }

    public static object[] LastSerialized(PhotonView view) => view._lastSerialized;

    #endregion

    #region Message queue

    internal static void Send(string callback, object arg = null)
    {
        Post(() =>
        {
            foreach (var behaviour in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>())
            {
                if (!_callbacks.TryGetValue((behaviour.GetType(), callback), out var method))
                {
                    method = FindMethod(behaviour.GetType(), callback, m => m.GetParameters().Length <= 1);
                    _callbacks[(behaviour.GetType(), callback)] = method;
                }
                if (method != null)
                {
                    PluginLoop.Run(() => method.Invoke(behaviour, method.GetParameters().Length == 0 ? null : new[] { arg }));
                }
            }
        });
    }

    internal static void Post(Action action)
    {
        PluginLoop.Ensure();
        _pending.Enqueue((Time.frameCount, action));
    }

    internal static void RunPending()
    {
        while (_pending.Count > 0 && PhotonNetwork.isMessageQueueRunning && PluginLoop.Due(_pending.Peek()))
        {
            PluginLoop.Run(_pending.Dequeue().action);
        }
        if (PhotonNetwork.room == null)
        {
            return;
        }
        foreach (var view in UnityEngine.Object.FindObjectsOfType<PhotonView>().Where(v => v.isMine))
        {
            var stream = new PhotonStream(true, null);
            if (Observe(view, stream))
            {
                view._lastSerialized = stream.ToArray();
            }
        }
    }

    // PUN calls OnPhotonSerializeView by name on observed components, so IPunObservable is not required.
    private static bool Observe(PhotonView view, PhotonStream stream)
    {
        bool any = false;
        // PUN 1 serializes only the components in the view's ObservedComponents list, at
        // sendRateOnSerialize (10 per second by default); this stub runs every component of the
        // view that has the method, every frame.
        foreach (var component in view.GetComponents<UnityEngine.MonoBehaviour>())
        {
            var method = FindMethod(component.GetType(), "OnPhotonSerializeView", m => m.GetParameters().Length == 2);
            if (method != null)
            {
                any = true;
                PluginLoop.Run(() => method.Invoke(component, new object[] { stream, new PhotonMessageInfo() }));
            }
        }
        return any;
    }

    #endregion

    internal static MethodInfo FindMethod(Type type, string name, Func<MethodInfo, bool> fits)
    {
        const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        for (var t = type; t != null; t = t.BaseType)
        {
            var method = t.GetMethods(flags).FirstOrDefault(m => m.Name == name && fits(m));
            if (method != null)
            {
                return method;
            }
        }
        return null;
    }

    // Merges on the server; a null value removes the key, as in PUN.
    internal static void MergeProperties(Hashtable target, Hashtable add)
    {
        foreach (var pair in add ?? new Hashtable())
        {
            if (pair.Value == null)
            {
                target.Remove(pair.Key);
            }
            else
            {
                target[pair.Key] = pair.Value;
            }
        }
    }

    private static PhotonPlayer NewRemote(string nickName) => new PhotonPlayer(nickName, 0) { UserId = Guid.NewGuid().ToString() };
}
