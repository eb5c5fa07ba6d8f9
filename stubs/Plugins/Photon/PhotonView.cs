// Stand-in for PUN 1's PhotonView: view ID, owner, RPCs by [PunRPC] method name and ownership transfer.
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public class PhotonView : Photon.MonoBehaviour
{
    [SerializeField] private int _viewId;
    [SerializeField] private int _ownerId;
    internal object[] _lastSerialized;

    // As in PUN, the owner's player ID is encoded in the view ID (ID * 1000 + n) until ownership is transferred.
    public int viewID
    {
        get => _viewId;
        set
        {
            _viewId = value;
            _ownerId = value / 1000;
        }
    }

    public PhotonPlayer owner => PhotonNetwork.room?.Players.Find(p => p.ID == _ownerId);

    // Rule: a view with no owner in the room (a scene object, or its owner left) is the master client's, or ours out of a room.
    public bool isMine => owner == null ? PhotonNetwork.room == null || PhotonNetwork.isMasterClient : owner == PhotonNetwork.player;

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        bool toSelf = target != PhotonTargets.Others;
        if (PhotonNetwork.playerList.Length > 1)
        {
            PhotonServer.SentRpcs.Add(new SentRpc { ViewID = viewID, Method = methodName, Target = target, Args = parameters });
        }
        if (toSelf && target == PhotonTargets.AllViaServer)
        {
            PhotonServer.Post(() =>
            {
                if (this != null)
                {
                    Execute(methodName, parameters);
                }
            });
        }
        else if (toSelf)
        {
            Execute(methodName, parameters);
        }
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        if (targetPlayer == PhotonNetwork.player)
        {
            Execute(methodName, parameters);
        }
        else
        {
            PhotonServer.SentRpcs.Add(new SentRpc { ViewID = viewID, Method = methodName, Player = targetPlayer, Args = parameters });
        }
    }

    public void TransferOwnership(PhotonPlayer newOwner)
    {
        var oldOwner = owner;
        _ownerId = newOwner?.ID ?? 0;
        PhotonServer.Send("OnOwnershipTransfered", new object[] { this, newOwner, oldOwner });
    }

    private void Execute(string methodName, object[] parameters)
    {
        bool found = false;
        foreach (var component in GetComponents<UnityEngine.MonoBehaviour>())
        {
            var method = PhotonServer.FindMethod(component.GetType(), methodName, m => m.IsDefined(typeof(PunRPC)) && Fits(m, parameters));
            if (method == null)
            {
                continue;
            }
            found = true;
            try
            {
                method.Invoke(component, parameters);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
        if (!found)
        {
            Debug.LogError($"PhotonView with ID {viewID} has no method \"{methodName}\" marked with the [PunRPC] attribute for {parameters.Length} parameter(s).");
        }
    }

    /// <summary>
    /// The parameter count must equal the argument count exactly. PUN also accepts an RPC method
    /// with an extra trailing PhotonMessageInfo parameter, but this stub never finds such a method.
    /// </summary>
    private static bool Fits(MethodInfo method, object[] args)
    {
        var types = method.GetParameters().Select(p => p.ParameterType).ToArray();
        return types.Length == args.Length && types.Zip(args, (t, a) => a == null ? !t.IsValueType : t.IsInstanceOfType(a)).All(ok => ok);
    }
}
