/*
 * Describes a prop that players can disguise as. It records its starting pose, builds stripped
 * visual copies of itself for disguise models, and decides who owns it on the network. GetModel
 * clones the whole object and recursively keeps only transforms, mesh renderers and filters, solid
 * colliders and, for remote copies, rigidbodies. Trigger events keep a list of overlapping
 * ownership takers. RequestOwnership and OnOwnershipTransfered share one timestamp, so ownership
 * changes at most once per 0.1 seconds of network time.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class Prop : bl_MonoBehaviour
{
    public float m_propHealth;
    public bool m_manualHealth;
    public float m_propMass;
    public bool m_manualMass;
    public int m_propSkinCost;
    public bool m_manualCost;
    public int m_propRarity;
    public bool m_manualRarity;

    private Vector3 _initPos;
    private Quaternion _initRot;

    public Transform m_playerModelRotation;

    private List<Collider> _overlapppingTakers = new List<Collider>();

    private double _lastTransfer = 0;
    private const double k_transferDelay = 0.1;

    #region MonoBehaviour

    /// <summary>
    /// Unity names instantiated copies with "(Clone)"; such objects get a newly allocated view ID
    /// instead of the one copied from their source. The start pose is captured at the end of Awake.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        if (name.Contains("(Clone)"))
        {
            PhotonView view = GetComponent<PhotonView>();
            if (view != null)
            {
                view.viewID = PhotonNetwork.AllocateViewID();
            }
        }
        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb != null)
        {
            // Without a Rigidbody, m_propMass only matters to callers that read it directly.
            rb.mass = m_propMass;
        }

        _initPos = transform.position;
        _initRot = transform.rotation;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Returns the root of a stripped copy. That root is either the copy's own
    /// m_playerModelRotation, detached and renamed, or a new "prop model" object holding the copy
    /// at zero local offset. With remote false, solid colliders move to layer 2 (Unity's built-in
    /// Ignore Raycast layer) and Rigidbodies are removed. With remote true, layers stay as they are
    /// and Rigidbodies are kept.
    /// </summary>
    public GameObject GetModel(bool remote = false)
    {
        GameObject model = Instantiate(gameObject);


        // Declared as null first so the lambda can refer to itself and recurse into children.
        System.Action<Transform> clearTr = null;
        clearTr = (tr) =>
        {
            if (tr.childCount > 0)
            {
                for (int i = 0; i < tr.childCount; i++)
                {
                    Transform child = tr.GetChild(i);
                    clearTr(child);
                }
            }
            bool hasRenderer = tr.GetComponent<Renderer>() != null;
            Collider collider = tr.GetComponent<Collider>();
            bool hasCollider = collider != null && collider.isTrigger == false;
            bool hasChildren = tr.childCount > 0;
            // A node with no renderer, no solid collider and no children is destroyed. A
            // trigger-only collider is not a reason to keep it.
            if (!hasRenderer && !hasCollider && !hasChildren)
            {
                Destroy(tr.gameObject);
                return;
            }
            List<Component> components = new List<Component>();
            tr.GetComponents<Component>(components);
            if (components.Count > 0)
            {
                System.Func<Component, bool>[] filters =
                {
                    (c) => c.GetType() == typeof(Transform),
                    (c) => c.GetType() == typeof(MeshRenderer),
                    (c) => c.GetType() == typeof(MeshFilter),
                    (c) => {
                        if(
                            c.GetType() == typeof(BoxCollider) ||
                            c.GetType() == typeof(MeshCollider)||
                            c.GetType() == typeof(CapsuleCollider) ||
                            c.GetType() == typeof(SphereCollider) ||
                            c.GetType() == typeof(WheelCollider)
                            )
                        {
                            // Only solid colliders pass this filter. In a local copy, passing also
                            // moves the collider's object to layer 2.
                            if ((c as Collider).isTrigger == false)
                            {
                                if (!remote)
                                {
                                    c.gameObject.layer = 2;
                                }
                                return true;
                            }
                        }
                        return false;
                    },
                    (c) => c.GetType() == typeof(Rigidbody) && remote,
                };
                // Walks backwards, and a component survives if any filter accepts it. The count
                // returned by RemoveComponentWithDependencies is subtracted from i, so entries it
                // reports as removed are skipped.
                for (int i = components.Count - 1; i >= 0; i--)
                {
                    Component comp = components[i];
                    bool remove = true;
                    foreach (var filter in filters)
                    {
                        if (remove)
                        {
                            if (filter(comp))
                            {
                                remove = false;
                            }
                        }
                    }
                    if (remove)
                    {
                        int delta = gameObject.RemoveComponentWithDependencies(comp, components);
                        i -= delta;
                    }
                }
            }
        };

        Transform tr;
        if (m_playerModelRotation != null)
        {
            // The copy's pivot, found through the copy's own Prop, is detached and becomes the
            // copy's parent. This inverts the hierarchy, so rotating the returned root turns the
            // prop around that pivot.
            tr = model.GetComponent<Prop>().m_playerModelRotation;
            tr.SetParent(null);
            tr.gameObject.name = "prop origin";
            model.transform.SetParent(tr);
            
        }
        else
        {
            tr = new GameObject("prop model").transform;
            model.transform.SetParent(tr);
            model.transform.localPosition = Vector3.zero;
            model.transform.localRotation = Quaternion.identity;
        }
        // Stripping runs after reparenting, so the pivot now sits outside the copy and is never
        // filtered.
        clearTr(model.transform);
        foreach (Collider col in model.GetComponentsInChildren<Collider>())
        {
            // Every remaining collider gets the ZeroFriction physics material loaded from
            // Resources.
            col.sharedMaterial = Resources.Load<PhysicMaterial>("ZeroFriction");
        }
        return tr.gameObject;
    }

    public string GetName()
    {
        return gameObject.name;
    }

    /// <summary>
    /// Returns the mean edge length of the box bounding all colliders on this object and its
    /// children, not a true volume. For example, a 1×2×3 box yields 2.
    /// </summary>
    public float GetVolume()
    {
        Collider[] colliders = GetComponentsInChildren<Collider>();
        Bounds bounds = Utils.BoundingBox(colliders);
        Vector3 size = bounds.size;
        return (size.x + size.y + size.z) / 3f;
    }

    private void OnTriggerEnter(Collider other)
    {
        OwnershipTaker taker = other.GetComponent<OwnershipTaker>();
        if (taker != null)
        {
            // Only colliders carrying OwnershipTaker are tracked. OnTriggerExit removes the
            // collider again, so the list holds the takers currently overlapping.
            _overlapppingTakers.Add(other);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        _overlapppingTakers.Remove(other);
    }

    public void RequestOwnership(PhotonView playerView)
    {
        // Requests arriving within k_transferDelay seconds of the last transfer are dropped.
        if(PhotonNetwork.time - _lastTransfer > k_transferDelay)
        {
            _TryTransferOwnership(playerView);
        }
    }

    /// <summary>
    /// Transfers of this view reported by the network also reset the throttle timestamp. The code
    /// expects viewAndPlayers[0] to be the PhotonView.
    /// </summary>
    public override void OnOwnershipTransfered(object[] viewAndPlayers)
    {
        PhotonView view = viewAndPlayers[0] as PhotonView;
	    if (view == photonView) {
			_lastTransfer = PhotonNetwork.time;
		}
    }

    #endregion

    #region Private Methods

    private void _TryTransferOwnership(PhotonView obj)
    {
        PhotonPlayer newOwner = obj.owner;
        PhotonPlayer ownerNow = photonView.owner;
        PhotonPlayer transferTo = null;

        // Nothing happens when the requester already owns the view.
        if (newOwner == ownerNow)
        {
            return;
        }
        PhotonView objectToBind = null;
        // Picks the overlapping taker closest by squared distance. FirstOrDefault gives null when
        // none overlap.
        Collider nearestTaker = _overlapppingTakers.OrderBy(x => (transform.position - x.transform.position).sqrMagnitude).FirstOrDefault();
        if (nearestTaker != null)
        {
            objectToBind = nearestTaker.GetComponent<OwnershipTaker>().m_photonView;
        }

        if (objectToBind != null)
        {
            Debug.DrawLine(transform.position, objectToBind.transform.position, Color.green, 0.1f);
            transferTo = objectToBind.owner;            
        }
        else
        {
            Debug.DrawLine(transform.position, obj.transform.position, Color.magenta, 0.1f);
            transferTo = newOwner;
        }

        // If the nearest taker belongs to another player, the request is refused. A requester wins
        // only when no taker overlaps or the nearest one is theirs.
        if(transferTo == newOwner)
        {
            photonView.TransferOwnership(transferTo);
			_lastTransfer = PhotonNetwork.time;
		}
    }

    #endregion
    
}
