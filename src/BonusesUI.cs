/*
 * Each frame, reads the cost of every item in the bonus manager's player equipment and shows it on
 * up to four price buttons, using 0 for an empty slot.
 */
using UnityEngine;
using System.Linq;
using PropHunt.Input.UI;
using PropHunt.Bonuses;

public class BonusesUI : MonoBehaviour
{
    public BonusManager bonusManager;
    [SerializeField] private BonusPriceUI _btn1;
    [SerializeField] private BonusPriceUI _btn2;
    [SerializeField] private BonusPriceUI _btn3;
    [SerializeField] private BonusPriceUI _btn4;

    private void Update()
    {
        if (bonusManager != null)
        {
            // Indexes 0 to 3 are read without a length check, so PlayerEquip must hold at least
            // four entries whenever bonusManager is set.
            var costs = bonusManager.PlayerEquip.Select(x => x != null ? x.bonusCost : 0).ToArray();
            if(_btn1 != null) _btn1.SetPrice(costs[0]);
            if (_btn2 != null) _btn2.SetPrice(costs[1]);
            if (_btn3 != null) _btn3.SetPrice(costs[2]);
            if (_btn4 != null) _btn4.SetPrice(costs[3]);
        }
    }
}
