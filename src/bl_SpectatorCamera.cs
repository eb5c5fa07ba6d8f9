/*
 * Drives a spectator camera that orbits a chosen player. On enable it detaches from its parent,
 * turns on its input object, builds a team-filtered list of players and refreshes that list every
 * second. Each OnUpdate shows the target's name and copies the room menu sensitivity into the
 * input. It then lets next and previous input cycle through the list and orbits the camera around
 * the target. The camera is pulled in when a collider on layer 10 blocks the view.
 */
using UnityEngine;
using System.Collections.Generic;
using PropHunt.Input;
using Input = PropHunt.Input.Input;

public class bl_SpectatorCamera : bl_MonoBehaviour
{
    public Transform target;
    public float distance = 10.0f;
    public Transform Provide;
    public List<Transform> OtherList = new List<Transform>();
    /// <summary>
    /// Index into OtherList; UpdateOtherList and the wrapping in UpdateTarget keep it in range.
    /// </summary>
    int CurrentOther = 0;
    public Team m_team;
    /// <summary>
    /// Name looked up with GameObject.Find; it is read only while isSearch is false.
    /// </summary>
    public string Follow = string.Empty;
    private bool isSearch = false;
    public float distanceMax = 15;
    public float distanceMin = .5f;
    public float yMaxLimit = 80;
    public float yMinLimit = -20;
    public bool SmoothMovement = true;
    public float SpeedSmooth = 5;
    /// <summary>
    /// Orbit angles in degrees that build up from look input: rotX is yaw, and rotY is applied as
    /// negated pitch in CamMovements.
    /// </summary>
    private float rotX = 0.0f;
    private float rotY = 0.0f;
    [SerializeField]private Input _inputInstance;
    private bl_RoomMenu _roomMenu;

    protected override void OnEnable()
    {
        base.OnEnable();
        // Every spectating session starts at 30 degrees of yaw and pitch.
        rotX = 30f;
        rotY = 30f;
        this.transform.parent = null;
        _inputInstance.gameObject.SetActive(true);
        _roomMenu = FindObjectOfType<bl_RoomMenu>();
        UpdateOtherList();
        isSearch = true;
        // Runs one update at once so the target and position are set before the first regular
        // update.
        OnUpdate();
        // Refreshes the list every second after a one-second delay; OnDisable cancels it by the
        // same name.
        InvokeRepeating("UpdateOtherList", 1, 1);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        CancelInvoke("UpdateOtherList");
    }

    void UpdateOtherList()
    {
        OtherList.Clear();
        bl_PlayerSettings[] Others = FindObjectsOfType<bl_PlayerSettings>();
        foreach (bl_PlayerSettings o in Others)
        {
            // Team.All admits every player; any other value admits only players whose m_Team
            // matches.
            if (m_team == Team.All || o.m_Team == m_team)
            {
                OtherList.Add(o.transform);
            }
        }
        // If the list shrinks from 4 players to 2 while CurrentOther is 3, the index resets to 0.
        if (CurrentOther >= OtherList.Count)
            CurrentOther = 0;
    }

    public override void OnUpdate()
    {
        if(target != null)GameUI.Instance.SpectatorUI.UpdateTargetName(target.name);
        _SetSensitivity();
        UpdateTarget();
        CamMovements();
    }

    void _SetSensitivity()
    {
        float sens = _roomMenu.m_sensitive;
        // Halves the menu value, so a sensitivity of 4 becomes a look sensitivity of 2.
        _inputInstance.LookSensitivity = sens / 2.0f;
    }

    void CamMovements()
    {
        if (target != null)
        {
            Vector2 e = Input.LookInput(_inputInstance);
            rotX += e.x;
            rotY += e.y;
            // The limits are negated because pitch is applied as -rotY: with yMinLimit -20 and
            // yMaxLimit 80, rotY is clamped to -80..20, so the pitch runs from -20 to 80 degrees.
            rotY = ClampAngle(rotY, -yMaxLimit, -yMinLimit);
            Quaternion rotation = Quaternion.Euler(-rotY, rotX, 0);
            // Each frame starts again from distanceMax rather than the last distance, so the
            // camera moves back out once nothing blocks it.
            float CurrentDistance = distanceMax;
            // The orbit pivot sits one unit above the target along the rotated up axis.
            Vector3 TargettPoint = target.position + rotation * new Vector3(0, 1);
            Vector3 position = TargettPoint + rotation * new Vector3(0.0f, 0.0f, -CurrentDistance);
            float OldDistance = distance;
            // Check for Collition with the wall
            if (!ReverseViewingPosCheck(position, TargettPoint, ref CurrentDistance))
            {
                // Stops 0.2 units short of the hit, so a wall hit at 6 units puts the camera at
                // 5.8.
                distance = CurrentDistance - 0.2f;
                position = TargettPoint + rotation * new Vector3(0.0f, 0.0f, -distance);
            }
            else
            {
                distance = CurrentDistance;
            }

            this.transform.rotation = rotation;
            // True when the camera moves outward compared with the last frame; only that case is
            // smoothed, while moving inward, or being above a height of 20, snaps the camera
            // straight into place.
            bool GetNewPos = OldDistance < distance;

            if (SmoothMovement == true && !(this.transform.position.y > 20) && (GetNewPos == true))
            {
                this.transform.position = Vector3.Lerp(this.transform.position, position, Time.deltaTime * SpeedSmooth);
            }
            else
            {
                this.transform.position = position;
            }
        }
    }

    /// <summary>
    /// Casts from the pivot toward the wanted camera position over distanceMax, on layer 10 only.
    /// It returns false and writes the hit distance when a non-trigger collider that is not part of
    /// the target is hit, and returns true otherwise.
    /// </summary>
    bool ReverseViewingPosCheck(Vector3 targetPos, Vector3 originPos, ref float hitDistance)
    {
        RaycastHit hit;
        // Bit mask that selects layer 10 only.
        int layerMask = 1 << 10;
        if (Physics.Raycast(originPos, targetPos - originPos, out hit, distanceMax, layerMask))
        {
            // Check if the hit object was not the object we were looking at
            if (!hit.collider.transform.IsChildOf(target) && hit.transform != target.transform && !hit.collider.isTrigger)
            {
                hitDistance = hit.distance;
                return false;
            }
        }
        return true;
    }

    void UpdateTarget()
    {
        // If Next and Prev are pressed in the same frame, Next wins; both are ignored while the
        // list is empty.
        if (Input.Next(_inputInstance) && OtherList.Count > 0)
        {
            isSearch = true;
            CurrentOther++;

            // With 3 players, Next from index 2 wraps around to 0.
            if (CurrentOther >= OtherList.Count)
                CurrentOther = 0;
        }
        else if (Input.Prev(_inputInstance) && OtherList.Count > 0)
        {
            isSearch = true;
            CurrentOther--;

            // Prev from index 0 wraps around to the last player.
            if (CurrentOther < 0)
                CurrentOther = OtherList.Count - 1;
        }

        if (!isSearch)
        {
            // Falls back to Provide when no object named Follow exists.
            if (GameObject.Find(Follow) != null)
                target = GameObject.Find(Follow).transform;
            else
                target = Provide;
        }
        else
        {
            if (OtherList.Count > 0)
            {
                target = OtherList[CurrentOther];
            }
            else
            {
                // Provide is the target when no player matches the team.
                target = Provide;
            }
        }
    }


    /// <summary>
    /// Brings the angle into the range -360..360 by whole turns before clamping, so 370 becomes 10
    /// and is then clamped to min..max.
    /// </summary>
    public static float ClampAngle(float angle, float min, float max)
    {
        while (angle > 360 || angle < -360)
        {
            if (angle < -360)
            {
                angle += 360;
            }
            if (angle > 360)
            {
                angle -= 360;
            }
        }
        return Mathf.Clamp(angle, min, max);
    }
}
