using UnityEngine;

/// <summary>
/// A trigger on the player: a prop it meets is asked to pass its ownership to this player.
/// </summary>
public class OwnershipTaker : MonoBehaviour
{
    public PhotonView m_photonView;

    private void OnTriggerEnter(Collider other)
    {
        Prop prop = other.GetComponentInParent<Prop>();
        if (prop != null && m_photonView.isMine)
        {
            prop.RequestOwnership(m_photonView);
        }
    }
}
