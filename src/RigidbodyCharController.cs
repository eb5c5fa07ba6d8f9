/*
 * Moves a physics-driven character from input taken relative to the camera. Each update reads
 * input into a target velocity, handles a hold toggle that stops turning, jumps when grounded and
 * turns the body toward the camera's heading. Each fixed step applies custom gravity, pushes the
 * body toward the target velocity and keeps it upright. OnCollisionStay sets grounded and the
 * fixed step clears it, so grounded holds only while a shallow-enough contact is reported. The
 * round-end event stops horizontal control, while gravity keeps acting.
 */
using UnityEngine;


[RequireComponent(typeof(Rigidbody))]
public class RigidbodyCharController : bl_MonoBehaviour
{
    #region Public Variables

    public float speed = 10.0f;
    public float maxVelocityChange = 10.0f;
    public bool canJump = true;
    public float maxJumpSlope = 30.0f;
    public float jumpHeight = 2.0f;

    #endregion

    #region Private Variables

    [SerializeField] private Transform CameraRoot;

    private bool grounded;

    [SerializeField] private float m_GravityMultiplier;

    private bool _holded = false;

    [SerializeField] private bl_TilHead _cameraTilt;

    [SerializeField] private Rigidbody _rigidbody;

    private float _gravity = 10.0f;
    private Vector3 _targetVelocity = Vector3.zero;

    private bool Finish = false;

    #endregion

    #region Gameplay

    protected override void Awake()
    {
        // Built-in gravity is turned off, and its magnitude is kept so OnFixedUpdate can apply it
        // scaled by m_GravityMultiplier.
        _gravity = Physics.gravity.magnitude;
        _rigidbody = GetComponent<Rigidbody>();
        _rigidbody.useGravity = false;
    }


    public override void OnUpdate()
    {
        if(PropHunt.Input.Input.Hold())
        {
            // Leaving hold snaps the camera's orbit back to the body's rotation and turns head
            // tilt back on.
            _holded = !_holded;
            if (_holded == false)
            {
                CameraRoot.GetComponent<ThirdPersonOrbitCamBasic>().ResetRotation(transform.rotation);
            }
            _cameraTilt.tiltActive = !_holded;
            PropHunt.Input.Input.Instance.mobileInputs.holdButton.SetToggle(_holded);
        }

        PropHunt.Bonuses.Effects.IStopMovementEffect[] stopEffects = GetComponents<PropHunt.Bonuses.Effects.IStopMovementEffect>();
        if (stopEffects.Length == 0)
        {
            //calculate how fast we should be moving
            _targetVelocity = PropHunt.Input.Input.MoveInput();
            // Any movement input cancels hold, with the same camera reset as toggling hold off.
            if (_holded == true && _targetVelocity.sqrMagnitude > 0f)
            {
                _holded = false;
                CameraRoot.GetComponent<ThirdPersonOrbitCamBasic>().ResetRotation(transform.rotation);
                _cameraTilt.tiltActive = !_holded;
                PropHunt.Input.Input.Instance.mobileInputs.holdButton.SetToggle(_holded);
            }
            // The camera root converts the input to world space, so moving forward follows the
            // camera's facing.
            _targetVelocity = CameraRoot.TransformDirection(_targetVelocity);
            _targetVelocity *= speed;

            // Jump
            if (grounded && canJump && PropHunt.Input.Input.Jump())
            {
                // Only the vertical speed is replaced; horizontal motion is kept.
                _rigidbody.velocity = new Vector3(_rigidbody.velocity.x, CalculateJumpVerticalSpeed(),
                    _rigidbody.velocity.z);
            }
        }
        else
        {
            _targetVelocity = Vector3.zero;
            _rigidbody.angularVelocity = Vector3.zero;
        }

        PropHunt.Bonuses.Effects.IStopRotationEffect[] stopRotateEffects = GetComponents<PropHunt.Bonuses.Effects.IStopRotationEffect>();
        if (stopRotateEffects.Length == 0 && _holded == false)
        {
            RotateView();
            // While turning is allowed, only pitch and roll are frozen so torque can yaw the body;
            // otherwise all rotation is frozen.
            _rigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        }
        else
        {
            _rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
        }
    }

    public override void OnFixedUpdate()
    {
        // Gravity is applied as a force scaled by mass, so the acceleration is g times
        // m_GravityMultiplier whatever the mass. It keeps acting after the round ends.
        _rigidbody.AddForce(new Vector3(0, -_gravity * m_GravityMultiplier * _rigidbody.mass, 0));
        if (Finish == true) { return; }

        // Calculate how fast we should be moving
        Vector3 velocity = _rigidbody.velocity;
        Vector3 velocityChange = (_targetVelocity - velocity);
        // The change per step is capped at maxVelocityChange on each horizontal axis: a target of
        // 10 from rest with a cap of 4 adds 4 this step. Vertical change is zeroed so jumps and
        // gravity are left alone.
        velocityChange.x = Mathf.Clamp(velocityChange.x, -maxVelocityChange, maxVelocityChange);
        velocityChange.z = Mathf.Clamp(velocityChange.z, -maxVelocityChange, maxVelocityChange);
        velocityChange.y = 0;

        // Apply a force that attempts to reach our target velocity
        _rigidbody.AddForce(velocityChange, ForceMode.VelocityChange);
        var rot = transform.rotation.eulerAngles; rot.x = 0; rot.z = 0;
        transform.rotation = Quaternion.Euler(rot);
        // Cleared on every fixed step; OnCollisionStay sets it again after the physics step if a
        // contact is shallow enough.
        grounded = false;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Subscribing in OnEnable and unsubscribing in OnDisable keeps exactly one handler while
        // the component is active.
        bl_EventHandler.OnRoundEnd += OnRoundEnd;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        bl_EventHandler.OnRoundEnd -= OnRoundEnd;
    }

    void OnRoundEnd() { Finish = true; }

    /// <summary>
    /// The yaw error between the body's forward and the flattened camera forward sets an angular
    /// velocity change that scales linearly to 10 at 60 degrees and stays there beyond. For
    /// example, 30 degrees adds 5. An error that AlmostEquals treats as zero within 1 degree stops
    /// the spin instead.
    /// </summary>
    private void RotateView()
    {
        var camFwd = CameraRoot.forward;
        camFwd.y = 0;
        var diff = Vector3.SignedAngle(transform.forward, camFwd, Vector3.up);
        var sign = Mathf.Sign(diff);
        var absValue = Mathf.Abs(diff);
        var maxAngle = 60f;
        var maxMagnitude = 10f;

        float smallValue = 1f;
        if (absValue.AlmostEquals(0, smallValue) == true)
        {
            _rigidbody.angularVelocity = Vector3.zero;
        }
        else
        {
            var rotateTorque = Vector3.up * Mathf.Lerp(0, maxMagnitude, absValue / maxAngle);
            _rigidbody.AddTorque(rotateTorque * sign, ForceMode.VelocityChange);
        }
    }


    void OnCollisionStay(Collision collisionInfo)
    {
        foreach (ContactPoint contact in collisionInfo.contacts)
        {
            // A contact whose normal lies within maxJumpSlope degrees of straight up counts as
            // ground.
            if (Vector3.Angle(Vector3.up, contact.normal) < maxJumpSlope)
            {
                grounded = true;
                Debug.DrawRay(contact.point, contact.normal, Color.cyan, 0.1f, false);
            }
            else
            {
                Debug.DrawRay(contact.point, contact.normal, Color.magenta, 0.1f, false);
            }
        }
    }


    /// <summary>
    /// Uses v = sqrt(2·h·g): a height of 2, g of 9.81 and a multiplier of 1 give about 6.26.
    /// </summary>
    float CalculateJumpVerticalSpeed()
    {
        // From the jump height and gravity we deduce the upwards speed 
        // for the character to reach at the apex.
        return Mathf.Sqrt(2 * jumpHeight * _gravity * m_GravityMultiplier);
    }

    #endregion

}
