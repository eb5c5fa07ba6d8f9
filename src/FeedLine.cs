/*
 * One feed entry that shows a message for a set time, can fade its CanvasGroup out, and then
 * destroys its own GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FeedLine: MonoBehaviour
{
    [SerializeField] Text NameText = null;
    public float m_showTime = 7f;
    public bool m_fade;
    CanvasGroup _selfCanvas;


    #region Public methods

    /// <summary>
    /// NaN marks an omitted time, which keeps the inspector value. An explicit time also overwrites
    /// m_showTime.
    /// </summary>
    public void Init(string message, float time = float.NaN)
    {
        NameText.text = message;
        _selfCanvas = GetComponent<CanvasGroup>();
        m_showTime = float.IsNaN(time) ? m_showTime : time;
        StartCoroutine(Hide(m_showTime));
    }

    #endregion

    #region Private methods

    IEnumerator Hide(float t)
    {
        yield return new WaitForSeconds(t);
        if (m_fade)
        {
            // Alpha drops by the elapsed seconds each frame, so a full fade from 1 takes about one
            // second.
            while (_selfCanvas.alpha > 0)
            {
                _selfCanvas.alpha -= Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
        }
        Destroy(gameObject);
    }

    #endregion
}
