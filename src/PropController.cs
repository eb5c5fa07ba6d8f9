/*
 * Lets a player disguise as a prop and mirrors that disguise on other clients. On the owning
 * client, pressing interact while aiming at an affordable prop calls Pickup, which swaps the local
 * model, resets health from the prop and sends a takeSkin request with the cost. The chosen prop's
 * name is streamed through OnPhotonSerializeView. Remote copies compare it with the last applied
 * name every update, rebuild their model and hit boxes when it changes, and estimate velocity from
 * frame-to-frame movement. Props are resolved by scene object name through GameObject.Find.
 */
using System.Collections.Generic;
using UnityEngine;


public class PropController : bl_MonoBehaviour {

    #region Serialized Unity Inspector Fields

    [SerializeField] private Transform _currentSkinLocal;
    [SerializeField] private Transform _currentSkinRemote;
    [SerializeField] private Transform _bottom;
    [SerializeField] private Detector _propAim;
    [SerializeField] private ThirdPersonOrbitCamBasic _camera;
    [SerializeField] private bl_PlayerDamageManager _health;

    #endregion

    #region Private Fields

    private string _currentSkinName;
    private string _appliedSkinName;

    #endregion

    #region Public Fields

    public Vector3 m_velocity;

    #endregion

    #region Private Variables

    private Vector3 _prevFramePos;
    private List<Prop> _propsNear = new List<Prop>();

    #endregion

    #region MonoBehaviour Callbacks

    protected override void Awake()
    {
        base.Awake();

        if (isMine == false)
        {
            // Only the owner simulates this body; other copies' Rigidbodies are kinematic.
            GetComponent<Rigidbody>().isKinematic = true;
        }
        _camera.Init(FindObjectOfType< bl_RoomMenu>());
        // The lambdas given to the aim detector remove a prop's highlight and reject props whose
        // name equals the current disguise.
        _propAim.SetUp(typeof(Prop), null, (x) => x.gameObject.RemoveHighlight(), (x) => (x as Prop).GetName() != _currentSkinName);
    }

    public override void OnUpdate()
    {
        if(isMine)
        {
            PropHunt.Bonuses.Effects.IStopShapingEffect[] stopEffects = GetComponents<PropHunt.Bonuses.Effects.IStopShapingEffect>();
            // Any attached component implementing IStopShapingEffect blocks shape changes for as
            // long as it stays attached.
            bool effectsActive = stopEffects.Length > 0;
            if (effectsActive == false)
            {
                if (PropHunt.Input.Input.Interact())
                {
                    if (_propAim.AimedProp != null)
                    {
                        Prop prop = _propAim.AimedProp as Prop;
                        bool isEnough = PlayerInfo.Instance.money >= prop.m_propSkinCost;
                        if (isEnough == true)
                        {
                            // The disguise is applied before the server answers, and only the
                            // money changes when the reply arrives. reward.increase sets the sign:
                            // a value of 50 with increase false subtracts 50.
                            Pickup(prop);
                            Dictionary<string, string> pars = new Dictionary<string, string>();
                            pars["skinCost"] = prop.m_propSkinCost.ToString();
                            ApiManager.SendRequest<Reward[]>(Request.takeSkin, pars)
                                .Then(x => {
                                    var reward = x[0];
                                    int value = reward.value * (reward.increase ? 1 : -1);
                                    PlayerInfo.Instance.money += value;                            
                                })
                                .Catch(x => {
                                    // A failed request leaves the money as it was.
                                });
                        }
                        else
                        {
                            GameUI.Instance.AddSystemMessage("not enough money!", 3f);
                        }
                    }
                }
            }
        }
        else
        {
            // Rebuilds only when the streamed name differs from the applied one. While both are
            // still null, nothing happens.
            if (_appliedSkinName != _currentSkinName)
            {
                _appliedSkinName = _currentSkinName;
                _ChangeShapeRemote(_currentSkinName);
            }

            Vector3 currentPos = transform.position;
            Vector3 vecDif = (currentPos - _prevFramePos);
            // Velocity is a finite difference between frames. The first frame measures from the
            // zero-initialised previous position.
            m_velocity = vecDif / Time.deltaTime;
            _prevFramePos = currentPos;
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// The name is stored before _ChangeShape so the next serialization sends it. The aim is
    /// refreshed only after the model has been swapped.
    /// </summary>
    public void Pickup(Prop aimedProp)
    {
        GameUI.Instance.SetShape(false);
        _currentSkinName = aimedProp.GetName();
        aimedProp.gameObject.RemoveHighlight();
        _ChangeShape(aimedProp);
        _propAim.UpdateAim();
    }

    public void ChangeShape(string propName)
    {
        // An unknown name leaves go null, and the following GetComponent call throws.
        var go = GameObject.Find(propName);
        Prop prop = go.GetComponent<Prop>();
        _currentSkinName = propName;
        _ChangeShape(prop);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Replaces the local model under the same parent, places it at _bottom and moves its colliders
    /// to layer 9. It then sets health to the prop's full value, sends that health to the other
    /// clients, retargets the camera and sets the body mass to a third of the prop's mass (for
    /// example, 6 becomes 2).
    /// </summary>
    private void _ChangeShape(Prop prop)
    {
        Transform localParent = _currentSkinLocal.parent;
        Destroy(_currentSkinLocal.gameObject);

        GameObject model = prop.GetModel();
        foreach (var coll in model.GetComponentsInChildren<Collider>())
        {
            coll.gameObject.layer = 9;
        }
        _currentSkinLocal = model.transform;
        _currentSkinLocal.SetParent(localParent);
        _currentSkinLocal.position = _bottom.transform.position;
        _currentSkinLocal.localRotation = Quaternion.identity;        

        //apply parameters
        _health.maxHealth = prop.m_propHealth;
        _health.health = _health.maxHealth;
        photonView.RPC("RpcSyncHealth", PhotonTargets.Others, _health.health);
        _camera.player = _currentSkinLocal;
        _camera.ResetTargetOffsets();
        GetComponent<Rigidbody>().mass = prop.m_propMass / 3;

        Debug.Log("shape gotten");
    }

    /// <summary>
    /// Remote counterpart: it builds the model with remote true, so colliders keep their layer and
    /// Rigidbodies survive. Every collider is then registered as a numbered hit box (Part0, Part1,
    /// and so on) with the body part manager.
    /// </summary>
    private void _ChangeShapeRemote(string objectName)
    {
        var go = GameObject.Find(objectName);
        Prop prop = go.GetComponent<Prop>();
        var localParent = _currentSkinRemote.parent;
        // Destroy takes effect only at the end of the frame, so the old model is detached first to
        // leave this hierarchy at once.
        _currentSkinRemote.SetParent(null);
        Destroy(_currentSkinRemote.gameObject);
        GameObject model = prop.GetModel(true);
        _currentSkinRemote = model.transform;
        _currentSkinRemote.SetParent(localParent);
        _currentSkinRemote.SetPositionAndRotation(_bottom.transform.position, transform.rotation);

        bl_BodyPartManager partManager = GetComponentInChildren<bl_BodyPartManager>();

        //Setup all colliders for BodyPartManager
        int index = 0;
        List<bl_BodyPartManager.Part> parts = new List<bl_BodyPartManager.Part>();
        foreach(var coll in model.GetComponentsInChildren<Collider>())
        {
            parts.Add(new bl_BodyPartManager.Part() { name = "Part" + index.ToString(), m_Collider = coll });
            // Each collider gets a kinematic Rigidbody, reusing one if present, so the loop below
            // can tag a body for every hit box.
            var rb = coll.gameObject.GetOrAddComponent<Rigidbody>();
            rb.isKinematic = true;
            index++;
        }

        //Set tags for Raycast Damage processors to acknowledge hit
        foreach (var rb in model.GetComponentsInChildren<Rigidbody>())
        {
            rb.tag = "BodyPart";
        }

        partManager.HitBoxs = parts;
        //Add necessary scripts to each collider
        partManager.AddScript();

        // The rigidbody list is replaced with an empty one before GetRigidBodys refills it.
        partManager.mRigidBody = new List<Rigidbody>();
        partManager.GetRigidBodys();
        partManager.SetKinematic(true);

    }

    #endregion

    #region PhotonEvents

    /// <summary>
    /// The owner writes the current disguise name on each serialization. Readers only store it and
    /// leave the rebuild to OnUpdate.
    /// </summary>
    private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting == true)
        {
            stream.SendNext(_currentSkinName);
        }
        else
        {
            _currentSkinName = (string)stream.ReceiveNext();
        }
    }

    #endregion

}
