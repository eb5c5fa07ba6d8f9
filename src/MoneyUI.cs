/*
 * Each frame, once both exist, shows PlayerInfo's money in _moneyTxt, formatted by NumberFormatter
 * with argument 4.
 */
using UnityEngine;
using UnityEngine.UI;
using UI = UnityEngine.UI;

public class MoneyUI : MonoBehaviour
{
	[SerializeField] Text _moneyTxt;

	void Update()
	{
		if (_moneyTxt != null && PlayerInfo.Instance != null) 
		{
			_moneyTxt.text = NumberFormatter.Format (PlayerInfo.Instance.money, 4) ;
		}
	}
}
