/*
 * Combines the player's controls into static queries, each of which checks a keyboard or mouse key
 * and the matching on-screen control, and either one is enough. MobileInputs holds the references
 * to the on-screen joystick and buttons, including four bonus slots. The queries reach those
 * controls through Instance, or through an Input passed to them. Interact, Hold, Bonus, Next and
 * Prev are true only on the frame of a press, while Jump and MoveInput report what is currently
 * held.
 */
using System;
using PropHunt.Input.UI;
using UnityEngine;

namespace PropHunt.Input
{
    [Serializable]
    public class MobileInputs
    {
        public FP_Joystick moveJoystick;
        public FP_Button interactButton;
        public FP_Button holdButton;
        public FP_Button jumpButton;
        public FP_Button nextButton;
        public FP_Button prevButton;
        /// <summary>
        /// Bonus reads only as many slots as this array holds, and an empty slot counts as not
        /// pressed.
        /// </summary>
        public FP_Button[] bonusButtons = new FP_Button[4];
    }

    /// <summary>
    /// The player's controls: keyboard and mouse through UnityEngine.Input, and the on-screen
    /// joystick and buttons in mobileInputs. Static calls given no instance use Instance.
    /// Keys: E interact, LeftShift hold (toggles), Space jump, 1-4 bonuses, axes Horizontal and
    /// Vertical to move, Mouse X and Mouse Y to look, Mouse0 next, Mouse1 previous.
    /// </summary>
    public class Input : MonoBehaviour
    {
        /// <summary>
        /// The position in this array gives the bonus: position 0 is bonus 1.
        /// </summary>
        private static readonly KeyCode[] k_bonusKeys = { KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4 };

        private static Input _instance;

        // The one in the scene, or a new one when the scene has none.
        public static Input Instance
        {
            get
            {
                // The found instance is cached. A destroyed instance compares equal to null, so
                // the search runs again.
                if (_instance == null)
                    _instance = FindObjectOfType<Input>();
                if (_instance == null)
                    _instance = new GameObject("Input").AddComponent<Input>();
                return _instance;
            }
        }

        public MobileInputs mobileInputs = new MobileInputs();

        public float LookSensitivity { get; set; } = 1f;

        public static bool Interact()
        {
            return _Down(KeyCode.E) || _Clicked(Instance.mobileInputs.interactButton);
        }

        public static bool Hold()
        {
            return _Down(KeyCode.LeftShift) || _Clicked(Instance.mobileInputs.holdButton);
        }

        public static bool Jump()
        {
            // Unlike Interact and Hold, this stays true on every frame the key or button is down.
            return UnityEngine.Input.GetKey(KeyCode.Space) || _Held(Instance.mobileInputs.jumpButton);
        }

        // index counts from 1: BonusManager takes PlayerEquip[index - 1].
        public static bool Bonus(out int index)
        {
            FP_Button[] buttons = Instance.mobileInputs.bonusButtons;
            // Keys are checked in order and the first hit returns. Pressing 1 and 3 together gives
            // index 1, and pressing only 3 gives i = 2 and index 3.
            for (int i = 0; i < k_bonusKeys.Length; i++)
            {
                if (_Down(k_bonusKeys[i]) || (i < buttons.Length && _Clicked(buttons[i])))
                {
                    index = i + 1;
                    return true;
                }
            }
            index = 0;
            return false;
        }

        public static Vector3 MoveInput()
        {
            FP_Joystick joystick = Instance.mobileInputs.moveJoystick;
            // A pressed joystick overrides the keyboard axes. Otherwise the axes fill x and z, and
            // y stays 0.
            if (joystick != null && joystick.IsPressed())
                return joystick.MoveInput();

            return new Vector3(UnityEngine.Input.GetAxis("Horizontal"), 0f, UnityEngine.Input.GetAxis("Vertical"));
        }

        public static Vector2 LookInput(Input input = null)
        {
            Vector2 mouse = new Vector2(UnityEngine.Input.GetAxis("Mouse X"), UnityEngine.Input.GetAxis("Mouse Y"));
            // The sensitivity comes from the Input that was passed in, or from Instance when none
            // is given.
            return mouse * _Or(input).LookSensitivity;
        }

        public static bool Next(Input input = null)
        {
            return _Down(KeyCode.Mouse0) || _Clicked(_Or(input).mobileInputs.nextButton);
        }

        public static bool Prev(Input input = null)
        {
            return _Down(KeyCode.Mouse1) || _Clicked(_Or(input).mobileInputs.prevButton);
        }

        private static Input _Or(Input input)
        {
            return input != null ? input : Instance;
        }

        private static bool _Down(KeyCode key)
        {
            return UnityEngine.Input.GetKeyDown(key);
        }

        private static bool _Clicked(FP_Button button)
        {
            // A null button, such as an unassigned slot, reads as not pressed.
            return button != null && button.WasPressed();
        }

        private static bool _Held(FP_Button button)
        {
            return button != null && button.IsPressed;
        }
    }
}
