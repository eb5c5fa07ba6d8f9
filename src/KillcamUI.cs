/*
 * Writes the killer's and target's names into the two killcam text fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class KillcamUI : MonoBehaviour 
{
	[SerializeField] private Text _targetNameTxt;
	[SerializeField] private Text _killerNameTxt;

	public void SetKillerName(string newName){
		_killerNameTxt.text = newName;
	}
	public void UpdateTargetName(string newName){
		_targetNameTxt.text = newName;
	}
}
