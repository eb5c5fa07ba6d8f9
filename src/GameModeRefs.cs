/*
 * Holds scene references that game mode components need once they are added at runtime.
 */
using UnityEngine;

public class GameModeRefs : MonoBehaviour
{
    [Header("Prop Hunt")]
    public Animator huntersDoorAnimator;

    public static GameModeRefs Instance
    {
        get
        {
            // Each access searches the scene again; it gives null when no instance exists.
            return FindObjectOfType<GameModeRefs>();
        }
    }
}
