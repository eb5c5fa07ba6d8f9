/*
 * Sets the label text and the amount text of a reward line; the amount is shown as a plain
 * integer.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardUI : MonoBehaviour
{
	[SerializeField] Text _labelTxt;
	[SerializeField] Text _summTxt;

	public void SetLabel(string text)
	{
		_labelTxt.text = text;
	}

	public void SetSumm(int summ)
	{
		_summTxt.text = summ.ToString();
	}
} 
