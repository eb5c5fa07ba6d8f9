using UnityEngine;
using UnityEngine.UI;

namespace PropHunt.Input.UI
{
    /// <summary>
    /// Shows a skin's price with its currency label, or the word "lock" with the currency hidden
    /// when the skin is not available.
    /// </summary>
    public class TakeSkinButton : MonoBehaviour
    {
        [SerializeField]
        private Text _priceText;

        [SerializeField]
        private Text _currencyText;

        public void SetPrice(int price, bool available)
        {
            _currencyText.gameObject.SetActive(available);
            if(available)
            {
                _priceText.text = price.ToString();
            }
            else
            {
                _priceText.text = "lock";
            }
        }
    }
}
