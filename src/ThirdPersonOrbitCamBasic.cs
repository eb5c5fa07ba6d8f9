/*
 * A third-person orbit camera that adds look input to yaw and pitch angles on each update and
 * places itself around the player from a pivot offset plus a camera offset. It pulls in toward the
 * pivot when a solid collider on layer 10 blocks the view. Other code can override and reset the
 * target offsets, field of view and pitch limit, and the smoothed values chase those targets. Init
 * must supply a room menu before the first update, because sensitivity is read from it every
 * frame. Updates stop once a round end event arrives, and nothing in this class clears that flag.
 */
using PropHunt.Input;
using UnityEngine;

public class ThirdPersonOrbitCamBasic : bl_MonoBehaviour
{

    public Transform player;
    public Vector3 pivotOffset = new Vector3(0.0f, 1.0f, 0.0f);//偏心旋转的高度
    public Vector3 camOffset = new Vector3(0.4f, 0.5f, -2.0f);
    public float smooth = 10f;
    public float horizontalAimingSpeed = 6f;
    public float verticalAimingSpeed = 6f;
    public float maxVerticalAngle = 30f; 
    public float minVerticalAngle = -60f; 
    public string XAxis = "Analog X";
    public string YAxis = "Analog Y";

    private Vector3 lookOffset;
    private float angleH = 0;
    private float angleV = 0;
    private Transform cam;
    private Vector3 relCameraPos;
    private float relCameraPosMag;
    private Vector3 smoothPivotOffset;
    private Vector3 smoothCamOffset;
    private Vector3 targetPivotOffset;
    private Vector3 targetCamOffset;
    private float defaultFOV;
    private float targetFOV;
    private float targetMaxVerticalAngle;
    private bool Finish = false;
    public float GetH { get { return angleH; } }

    public Transform m_look;
    bl_RoomMenu _roomMenu;

    /// <summary>
    /// Starts the camera at the raw offsets with no rotation, records the ray length used by
    /// ViewingPosCheck, and derives size-scaled targets from the player's colliders.
    /// </summary>
    protected override void Awake()
    {
        cam = transform;
        cam.position = player.position + Quaternion.identity * pivotOffset + Quaternion.identity * camOffset;
        cam.rotation = Quaternion.identity;

        relCameraPos = transform.position - player.position;
        // This length is half a unit shorter than the starting camera distance.
        relCameraPosMag = relCameraPos.magnitude - 0.5f;

        smoothPivotOffset = pivotOffset;
        smoothCamOffset = camOffset;
        defaultFOV = cam.GetComponent<Camera>().fieldOfView;
        angleH = player.eulerAngles.y;

        lookOffset = new Vector3(camOffset.x, camOffset.y, 0);

        ResetTargetOffsets();
        ResetFOV();
        ResetMaxVerticalAngle();

    }

    public void Init(bl_RoomMenu r)
    {
        _roomMenu = r;
    }

    void _SetSensitivity()
    {
        float s = _roomMenu.m_sensitive;
        // Menu sensitivity is divided by 1.294 before it reaches the input system; for example, 15
        // becomes about 11.6.
        PropHunt.Input.Input.Instance.LookSensitivity = (s / 1.294f);
    }

    public override void OnUpdate()
    {
        if (Finish) return;

        _SetSensitivity();

        Vector2 inputOffset = PropHunt.Input.Input.LookInput(null);
        angleH += inputOffset.x;
        angleV += inputOffset.y;
        // Pitch is clamped to the current target maximum rather than to maxVerticalAngle, so
        // SetMaxVerticalAngle takes effect here. Yaw is never clamped.
        angleV = Mathf.Clamp(angleV, minVerticalAngle, targetMaxVerticalAngle);

        Quaternion camYRotation = Quaternion.Euler(0, angleH, 0);
        Quaternion aimRotation = Quaternion.Euler(-angleV, angleH, 0);
        cam.rotation = aimRotation;
        // Field of view closes a deltaTime fraction of the gap each frame, so it eases out rather
        // than moving at a fixed speed.
        cam.GetComponent<Camera>().fieldOfView = Mathf.Lerp(cam.GetComponent<Camera>().fieldOfView, targetFOV, Time.deltaTime);
        Vector3 baseTempPosition = player.position + camYRotation * targetPivotOffset;
        Vector3 noCollisionOffset = targetCamOffset;

        // The ideal position uses the unsmoothed targets, and the obstruction cast runs from the
        // yaw-only pivot to it.
        Vector3 targetPos = baseTempPosition + aimRotation * targetCamOffset;
        float obstructionDepth = DoubleViewingPosCheck(baseTempPosition, targetPos);
        // Shortens the target offset along its own direction by the blocked depth. For example,
        // magnitude 2 with depth 0.7 leaves length 1.3 in the same direction.
        Vector3 finalPivotOffset = noCollisionOffset.normalized * (noCollisionOffset.magnitude - obstructionDepth);
        smoothPivotOffset = Vector3.Lerp(smoothPivotOffset, targetPivotOffset, smooth * Time.deltaTime);
        // With the usual negative z behind the pivot, a smaller z means the camera moves further
        // out, which is eased at twice the smoothing rate. Any closer offset is applied in the
        // same frame.
        if (finalPivotOffset.z < smoothCamOffset.z)
        {
            smoothCamOffset = Vector3.Lerp(smoothCamOffset, finalPivotOffset, smooth * Time.deltaTime * 2);
        }
        else//Else: no collision, normal camera rotation
        {
            smoothCamOffset = finalPivotOffset;
        }
        cam.position = player.position + camYRotation * smoothPivotOffset + aimRotation * smoothCamOffset;

        // Mirrors the camera depth along m_look's parent z axis; with smoothCamOffset.z = -2 it
        // sits at z = 2.
        m_look.localPosition = new Vector3(0, 0, -smoothCamOffset.z);

    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // The handler is subscribed only while the component is enabled, so a round that ends
        // while it is disabled does not set Finish.
        bl_EventHandler.OnRoundEnd += OnRoundEnd;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        bl_EventHandler.OnRoundEnd -= OnRoundEnd;
    }

    void OnRoundEnd()
    {
        Finish = true;
    }

    public void SetTargetOffsets(Vector3 newPivotOffset, Vector3 newCamOffset)
    {
        targetPivotOffset = newPivotOffset;
        targetCamOffset = newCamOffset;
    }

    public void ResetTargetOffsets()
    {
        // Scales the offsets to the player's size from the combined collider bounds. Extents (0.5,
        // 1, 0.5) with the defaults give pivot (0, 2, 0) and camera offset (0.9, 0.5, -2), because
        // an average extent of 0.67 clamps the factor to 1.
        Collider[] colliders = player.GetComponentsInChildren<Collider>();
        Vector3 extents = Utils.BoundingBox(colliders).extents;
        float averageExtent = (extents.x + extents.y + extents.z) / 3;
        SetTargetOffsets(pivotOffset * extents.y + new Vector3(0, extents.y, 0),
            camOffset * Mathf.Clamp01(averageExtent / 0.5f) + new Vector3(extents.x, 0, 0));
    }

    public void ResetYCamOffset()
    {
        targetCamOffset.y = camOffset.y;
    }

    public void SetYCamOffset(float y)
    {
        targetCamOffset.y = y;
    }

    public void SetXCamOffset(float x)
    {
        targetCamOffset.x = x;
    }

    public void SetFOV(float customFOV)
    {
        this.targetFOV = customFOV;
    }

    public void ResetFOV()
    {
        this.targetFOV = defaultFOV;
    }

    public void SetMaxVerticalAngle(float angle)
    {
        this.targetMaxVerticalAngle = angle;
    }

    public void ResetMaxVerticalAngle()
    {
        this.targetMaxVerticalAngle = maxVerticalAngle;
    }

    float DoubleViewingPosCheck(Vector3 basePos, Vector3 checkPos)
    {
        float yOffset = player.GetComponentInChildren<Collider>().bounds.size.y * 0.5f;
        float h = 0;
        // A true result means nothing blocking was hit, so there is no pull-in. Otherwise h holds
        // how far beyond the hit the target lies.
        if (ReverseViewingPosCheck(checkPos, basePos, ref h))
        {
            return 0;
        }

        // Adds a 0.2 margin and caps the result at the full pivot-to-camera distance. For example,
        // distance 2 with a hit at 1.5 gives h = 0.5 and a depth of 0.7.
        return Mathf.Clamp(h + 0.2f, 0, (checkPos - basePos).magnitude);
    }

    /// <summary>
    /// Casts from targetPos toward originPos over relCameraPosMag and returns false when it hits a
    /// non-trigger collider outside the player.
    /// </summary>
    bool ViewingPosCheck(Vector3 targetPos, Vector3 originPos)
    {
        RaycastHit hitInfo;
        // Only layer 10 is tested.
        int cullingMask = 1 << 10;

        if (Physics.Raycast(targetPos, originPos - targetPos,
            out hitInfo, relCameraPosMag, cullingMask))
        {
            if (!hitInfo.collider.transform.IsChildOf(player) && !hitInfo.collider.isTrigger)
            {
                return false;
            }
        }
        return true;
    }

    bool ReverseViewingPosCheck(Vector3 targetPos, Vector3 originPos, ref float hitoffset)
    {
        RaycastHit hitInfo;
        float distance = (targetPos - originPos).magnitude;
        int cullingMask = 1 << 10;

        if (Physics.Raycast(originPos, targetPos - originPos,
            out hitInfo, distance, cullingMask))
        {
            // Ignores the player's own colliders, this camera and triggers, so only other solid
            // colliders count as blocking.
            if (!hitInfo.collider.transform.IsChildOf(player) && hitInfo.transform != this.transform && !hitInfo.collider.isTrigger)
            {
                hitoffset = distance - hitInfo.distance;
                return false;
            }
        }
        return true;
    }

    public float getCurrentPivotMagnitude(Vector3 finalPivotOffset)
    {
        return Mathf.Abs((finalPivotOffset - smoothPivotOffset).magnitude);
    }

    /// <summary>
    /// Only yaw is taken from q. Pitch keeps its current value, and the position updates on the
    /// next OnUpdate.
    /// </summary>
    public void ResetRotation(Quaternion q)
    {
        Vector3 angle = q.eulerAngles;
        angleH = angle.y;
        Quaternion aimRotation = Quaternion.Euler(-angleV, angleH, 0);
        cam.rotation = aimRotation;
    }

}
