/*
 * Hides this GameObject whenever bl_EventHandler raises OnRoundEnd; Enable shows it again.
 */
using UnityEngine;



public class PlayerUI : bl_MonoBehaviour
{
    protected override void OnEnable()
    {
        base.OnEnable();

        bl_EventHandler.OnRoundEnd += Disable;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // Unsubscribing here keeps a disabled or destroyed object from getting later round-end
        // events.
        bl_EventHandler.OnRoundEnd -= Disable;
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }

    public void Enable()
    {
        gameObject.SetActive(true);
    }
}
