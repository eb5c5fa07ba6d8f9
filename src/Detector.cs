/*
 * Picks which object the player is aiming at. A thin box trigger stretched out in front of this
 * transform collects colliders whose parents carry the component type given to SetUp and pass
 * every condition. OnUpdate then chooses one of those components as AimedProp, by a camera-forward
 * raycast in point mode or by the nearest visible one in area mode. When the choice changes,
 * OnUpdate calls the unselect and select callbacks. SetUp must run before any trigger event,
 * because the handlers read _type and _conditions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Detector : bl_MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] private PhotonView _myPhotonView;
    [SerializeField] private Transform _camera;

    [Header("Settings")]
    [SerializeField] private float _detectionRadius = 10.0f;
    [SerializeField] private float _rayWidth = 0.1f;
    /// <summary>
    /// In point mode only what the camera looks straight at counts; in area mode any collected prop
    /// the camera can see counts.
    /// </summary>
    [SerializeField] private DetectorMode _mode = DetectorMode.point;

    public Component AimedProp { get { return this._aimedProp; } }

    private Component _aimedProp;
    private BoxCollider _collider;
    /// <summary>
    /// Colliders seen entering the box, kept until they exit, turn null, or fail a condition in
    /// UpdateAim.
    /// </summary>
    private List<Collider> _propsColliders = new List<Collider>();

    private Type _type;
    private List<Func<Component, bool>> _conditions;
    private Action<Component> _selectAction;
    private Action<Component> _unselectAction;

    protected override void Awake()
    {
        base.Awake();
        this._UpdateCollider();
    }

    private void OnTriggerEnter(Collider c)
    {
        // Only colliders on this client's own PhotonView are collected, and solid ones only, so
        // other triggers are ignored.
        var prop = c.GetComponentInParent(this._type);
        if (prop != null
            && this._myPhotonView.isMine
            && c.isTrigger == false
            && this._conditions.All(cond => cond(prop))
        )
        {
            this._propsColliders.Add(c);
        }
    }

    private void OnTriggerExit(Collider c)
    {
        // Removal checks only the component type, not the conditions, so a collider added earlier
        // is dropped even if its state has changed since.
        var prop = c.GetComponentInParent(this._type);
        if (prop != null)
        {
            this._propsColliders.Remove(c);
        }
    }

    /// <summary>
    /// Callers run this when a condition's result may have changed while a collider stayed inside
    /// the box, since trigger events alone would not drop it.
    /// </summary>
    public void UpdateAim()
    {
        // Remove invalid if due to condition can be invalid
        this._propsColliders.RemoveAll(
            c =>
            {
                var prop = c.GetComponentInParent(this._type);
                var result = this._conditions.All(cond => cond(prop));
                return !result;
            }
        );
    }

    public override void OnUpdate()
    {
        Component prop = null;
        // Remove null's (which can't be if OnTriggerExit is called as expected).
        this._propsColliders.RemoveAll(c => c == null);
        // Distinct makes a prop with several colliders count once.
        var allProps = this._propsColliders.Select(c => c.GetComponentInParent(this._type)).Distinct();
        if (allProps.Count() > 0)
        {
            if (this._mode == DetectorMode.area)
            {
                // For each prop, takes the closest point among its colliders to the detector. It
                // keeps the prop only if a ray from the camera to that point first hits the same
                // prop. Of the kept props, it picks the one whose transform is nearest the camera,
                // or null if none is kept.
                var targetProp = (
                    from kv in
                    allProps
                        .Select(x => new
                        {
                            Key = x,
                            Value = _propsColliders
                                .Where(c => c.GetComponentInParent(this._type) == x)
                                .Select(x1 => x1.ClosestPoint(transform.position))
                                .OrderBy(x1 => (x1 - transform.position).sqrMagnitude).First()
                        })
                        .Where(x =>
                        {
                            var keyProp = x.Key;
                            var targetPoint = x.Value;
                            var dir = (targetPoint - _camera.position).normalized;
                            RaycastHit hit;
                            // Reach is the distance from the camera to the box centre plus the box
                            // depth: a centre 5 units away with a depth of 10 gives a 15-unit ray.
                            var dist = (this._collider.transform.position - this._camera.position).magnitude + _collider.size.z;
                            // The mask clears layer 9 from the default raycast layers, so the ray
                            // passes through that layer.
                            var mask = Physics.DefaultRaycastLayers - (1 << 9);
                            if (Physics.Raycast(this._camera.position, targetPoint - this._camera.position, out hit, dist, mask))
                            {
                                Component hitProp = hit.transform.GetComponentInParent(this._type);
                                if (hitProp != null && hitProp == keyProp)
                                {
                                    Debug.DrawLine(this._camera.position, targetPoint, Color.green, Time.deltaTime);
                                    return true;
                                }
                                Debug.DrawLine(this._camera.position, hit.point, Color.red, Time.deltaTime);
                                Debug.DrawLine(this._camera.position, targetPoint, Color.red, Time.deltaTime);
                            }
                            return false;
                        })
                        .OrderBy(x => (x.Key.transform.position - this._camera.position).sqrMagnitude)
                    select kv.Key
                ).FirstOrDefault();
                prop = targetProp;
            }
            else if (this._mode == DetectorMode.point)
            {
                RaycastHit hit;
                float dist = (this._collider.transform.position - this._camera.position).magnitude + _collider.size.z;
                var mask = Physics.DefaultRaycastLayers - (1 << 9);
                // If the ray hits nothing, prop stays null.
                if (Physics.Raycast(this._camera.position, this._camera.forward, out hit, dist, mask))
                {
                    Debug.DrawLine(this._camera.position, (this._camera.position + this._camera.forward * dist), Color.red, Time.deltaTime);
                    Component hitProp = hit.transform.GetComponentInParent(this._type);
                    // A hit only counts when it belongs to a prop already collected by the
                    // trigger, so a prop beyond the box or failing a condition is not selected.
                    if (hitProp == null || allProps.Contains(hitProp) == false)
                    {
                        prop = null;
                    }
                    else
                    {
                        prop = hitProp;
                    }
                }
            }
        }
        // The callbacks fire only on a change, unselect for the old prop before select for the new
        // one.
        if (prop != this._aimedProp)
        {
            if (this._aimedProp != null && this._unselectAction != null)
            {
                this._unselectAction(this._aimedProp);
            }
            if (prop != null && this._selectAction != null)
            {
                this._selectAction(prop);
            }
        }
        this._aimedProp = prop;
    }

    public void SetUp(Type type, Action<Component> selectAction = null, Action<Component> unselectAction = null, params Func<Component, bool>[] conditions)
    {
        this._type = type;
        // The conditions array is copied into a new list; with none given, All passes every prop.
        this._conditions = new List<Func<Component, bool>>(conditions);
        this._selectAction = selectAction;
        this._unselectAction = unselectAction;
    }

    public void UpdateCollider()
    {
        this._UpdateCollider();
    }

    private void _UpdateCollider()
    {
        BoxCollider collider = GetComponent<BoxCollider>();
        if (collider == null)
        {
            collider = gameObject.AddComponent<BoxCollider>();
        }
        this._collider = collider;

        this._UpdateColliderSize(this._collider);
    }

    private void _UpdateColliderSize(BoxCollider collider)
    {
        collider.center = Vector3.zero;
        // Shifting this transform forward by half the radius lets the centred box span local z
        // from 0 to the radius. A radius of 10 puts the transform at z 5 and the box from 0 to 10
        // along the parent's forward axis.
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, this._detectionRadius * 0.5f);
        collider.size = new Vector3(this._rayWidth, this._rayWidth, this._detectionRadius);

        collider.isTrigger = true;
    }
}
