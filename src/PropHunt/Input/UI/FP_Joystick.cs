/*
 * Abstract base for on-screen joysticks: subclasses raise start, move and end events that carry
 * the joystick itself, and report movement, pressed state and rotation.
 */
using System;
using UnityEngine;

namespace PropHunt.Input.UI
{
    public abstract class FP_Joystick : MonoBehaviour
    {
        public abstract event Action<FP_Joystick, Vector2> OnStartJoystickMovement;
        public abstract event Action<FP_Joystick, Vector2> OnJoystickMovement;
        public abstract event Action<FP_Joystick> OnEndJoystickMovement;

        public abstract Vector3 MoveInput();
        public abstract void Rotate(Transform transformToRotate, float speed);
        public abstract bool IsPressed();
        public abstract void Enable(bool enable);
    }

    /// <summary>
    /// Serializable, so a field of this type is edited in the Inspector with both alphas.
    /// </summary>
    [Serializable]
    public class AlphaControll
    {
        public float idleAlpha = 0.5f;
        public float pressedAlpha = 1f;
    }
}
