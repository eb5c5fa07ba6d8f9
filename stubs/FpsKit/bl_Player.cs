// Stand-in for the FPS kit's player parts: bl_BodyPartManager (hit boxes), bl_TilHead, bl_PlayerSettings, bl_FirstPersonController (look and walk), bl_Ragdoll.
using System;
using System.Collections.Generic;
using UnityEngine;

public class bl_BodyPartManager : MonoBehaviour
{
    public List<Part> HitBoxs = new List<Part>();
    public List<Rigidbody> mRigidBody = new List<Rigidbody>();

    public void AddScript()
    {
        bl_PlayerDamageManager damageManager = GetComponentInParent<bl_PlayerDamageManager>();
        foreach (Part part in HitBoxs)
        {
            part.m_Collider.gameObject.AddComponent<bl_HitBox>().m_DamageManager = damageManager;
        }
    }

    public void GetRigidBodys()
    {
        mRigidBody.AddRange(GetComponentsInChildren<Rigidbody>());
    }

    public void SetKinematic(bool kinematic)
    {
        foreach (Rigidbody body in mRigidBody)
        {
            body.isKinematic = kinematic;
        }
    }

    [Serializable]
    public class Part
    {
        public string name;
        public Collider m_Collider;
    }
}

// Put on a body part's collider so a bullet finds the damage manager the part belongs to.
public class bl_HitBox : MonoBehaviour
{
    public bl_PlayerDamageManager m_DamageManager;
}

public class bl_TilHead : MonoBehaviour
{
    public float m_TiltAngle = 5f;
    public float m_TiltSpeed = 6f;

    private float _tilt;

    public bool tiltActive { get; set; } = true;

    // Leans the head (roll) toward the sideways move while active, back upright otherwise.
    private void Update()
    {
        float target = tiltActive ? -PropHunt.Input.Input.MoveInput().x * m_TiltAngle : 0f;
        _tilt = Mathf.Lerp(_tilt, target, Time.deltaTime * m_TiltSpeed);
        Vector3 euler = transform.localRotation.eulerAngles;
        transform.localRotation = Quaternion.Euler(euler.x, euler.y, _tilt);
    }
}

public class bl_PlayerSettings : MonoBehaviour
{
    public Team m_Team;
}

// Its own player looks with the mouse axes (the body turns, the head pitches) and walks with the move axes.
public class bl_FirstPersonController : MonoBehaviour
{
    public Transform m_Head;
    public float m_WalkSpeed = 4f;

    private PhotonView _view;

    private void Awake()
    {
        _view = GetComponent<PhotonView>();
    }

    private void Update()
    {
        if (_view != null && !_view.isMine) return;
        transform.Rotate(new Vector3(0f, Input.GetAxis("Mouse X"), 0f));
        m_Head.Rotate(new Vector3(-Input.GetAxis("Mouse Y"), 0f, 0f));
        transform.Translate(new Vector3(Input.GetAxis("Horizontal"), 0f, Input.GetAxis("Vertical")) * m_WalkSpeed * Time.deltaTime);
    }
}

public class bl_Ragdoll : MonoBehaviour
{
}
