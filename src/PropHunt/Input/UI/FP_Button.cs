using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PropHunt.Input.UI
{
    /// <summary>
    /// An on-screen button: held while the pointer is down, and a press that Input takes once.
    /// Toggled on, it shows its toggled sprite (when it has one).
    /// </summary>
    public class FP_Button : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public Image m_icon;
        public Sprite m_sprite;
        public Sprite m_toggledSprite;

        private bool _pressed;
        private bool _toggled;

        public bool IsPressed { get; private set; }

        // True once per press, so a held button acts like a key that went down.
        public bool WasPressed()
        {
            bool pressed = _pressed;
            _pressed = false;
            return pressed;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            IsPressed = _pressed = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            IsPressed = false;
        }

        public void SetIcon(Sprite sprite, Sprite toggledSprite)
        {
            m_sprite = sprite;
            m_toggledSprite = toggledSprite;
            SetToggle(_toggled);
        }

        public void SetToggle(bool toggled)
        {
            _toggled = toggled;
            m_icon.sprite = toggled && m_toggledSprite != null ? m_toggledSprite : m_sprite;
        }
    }
}
