/*
 * Every frame, shows the button only while the detector aims at a prop and this object has no
 * stop-shaping effect. The button gets the prop's skin cost, and the prop gets a highlight: the
 * default color if the player can pay, unavailableColor if not.
 */
using PropHunt.Bonuses.Effects;
using PropHunt.Input.UI;
using UnityEngine;

public class TakeSkinUI : MonoBehaviour
{
    public Detector propDetector;
    public PropController controller;

    public Color unavailableColor;

    [SerializeField] private TakeSkinButton _btn;

    private void Update()
    {
        // With any reference unassigned, the button keeps its last visibility.
        if (propDetector != null && controller != null && _btn != null)
        {
            var effects = GetComponents<IStopShapingEffect>();
            bool isTransforming = effects.Length > 0;

            bool aimsAtProp = propDetector.AimedProp != null && !isTransforming;
            if (aimsAtProp)
            {
                var prop = propDetector.AimedProp.GetComponent<Prop>();
                bool isAffordable = PlayerInfo.Instance.money >= prop.m_propSkinCost;

                _btn.SetPrice(prop.m_propSkinCost, true);

                prop.gameObject.AddHighlight(isAffordable ? (Color?)null : unavailableColor);
            }

            _btn.gameObject.SetActive(aimsAtProp);
        }
    }
}
