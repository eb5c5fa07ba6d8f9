// Stand-in for the FPS kit's bl_PhotonHelper and bl_MonoBehaviour: the Photon base classes of the game's scripts.
using UnityEngine;

public class bl_PhotonHelper : Photon.PunBehaviour
{
    // Hooks for subclasses, which call base first.
    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }

    public bool isMine
    {
        get { return photonView.isMine; }
    }

    public GameMode GetGameMode
    {
        get { return PhotonNetwork.room.GetGameMode(); }
    }
}

public class bl_MonoBehaviour : bl_PhotonHelper
{
    protected virtual void Awake()
    {
    }

    public virtual void OnUpdate()
    {
    }

    public virtual void OnFixedUpdate()
    {
    }

    private void Update()
    {
        OnUpdate();
    }

    private void FixedUpdate()
    {
        OnFixedUpdate();
    }
}
