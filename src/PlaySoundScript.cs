/*
 * Plays soundClip at the main camera's position each time the animator enters the state this
 * behaviour is attached to.
 */
using UnityEngine;

public class PlaySoundScript : StateMachineBehaviour
{
    [Header("Audo Clips")]
    public AudioClip soundClip;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        AudioSource.PlayClipAtPoint(soundClip, Camera.main.transform.position);
    }
}
