/*
 * Spawns a FeedLine from a prefab for each message and places it under a content panel, either at
 * the top of the list or at its end.
 */
using UnityEngine;
using UnityEngine.UI;

public class FeedUI : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] protected GameObject _linePrefab = null;
    [SerializeField] protected Transform _contentPanel = null;

    [Header("Settings")]
    public EAddTo m_addTo = EAddTo.head;
    public enum EAddTo
    {
        head,
        tail
    }

    #region Public methods
    public void AddLine(string text, float time = float.NaN)
    {
        GameObject line = Instantiate(_linePrefab);
        line.GetComponent<FeedLine>().Init(text,time);
        line.transform.SetParent(_contentPanel, false);
        // Tail needs no extra call, because SetParent appends the new child as the last sibling.
        if(m_addTo == EAddTo.head)
        {
            line.transform.SetAsFirstSibling();
        }
    }

    #endregion
}
