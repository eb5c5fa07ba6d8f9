/*
 * Puts a target name into one text field when UpdateTargetName is called.
 */
using UnityEngine;
using UnityEngine.UI;

//观察者UI
public class SpectatorUI : MonoBehaviour
{
    [SerializeField] private Text _targetNameTxt;

    public void UpdateTargetName(string newName)
    {
        _targetNameTxt.text = newName;
    }
}
