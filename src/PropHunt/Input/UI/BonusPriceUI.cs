/*
 * Writes a given integer price, in decimal form, into an Inspector-assigned UI Text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PropHunt.Input.UI
{
    public class BonusPriceUI : MonoBehaviour
    {
        public Text m_priceText;

        public void SetPrice(int price)
        {
            m_priceText.text = price.ToString();
        }
    }
}
