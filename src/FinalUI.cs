/*
 * Fills an end-of-round screen: a victory or fail label, the remaining time as minutes and
 * seconds, and reward lines whose amounts add up to a shown total.
 */
using UnityEngine;
using UnityEngine.UI;

public class FinalUI : MonoBehaviour
{
    [SerializeField] RectTransform _content = null;
    [SerializeField] Text _totalSummTxt = null;
    [SerializeField] GameObject _linePrefab = null;
    [SerializeField] Text _victoryTxt = null;
    [SerializeField] Text _failTxt = null;
    [SerializeField] Text _timerTxt = null;

    int _summ = 0;

    public void SetRoundResult(bool victory)
    {
        _victoryTxt.gameObject.SetActive(victory);
        _failTxt.gameObject.SetActive(!victory);
    }

    /// <param name="remainingSeconds">remaining time till end of round</param>
    public void SetTimeLeft(int remainingSeconds)
    {
        // Example: 125 seconds gives ss = 5 and mm = 2. Minutes wrap at 60, so 3725 seconds gives
        // mm = 2 and ss = 5.
        int seconds_in_minute = 60;
        int ss = Mathf.FloorToInt(remainingSeconds % seconds_in_minute);
        int mm = Mathf.FloorToInt((remainingSeconds / seconds_in_minute) % seconds_in_minute);

        string timeFormat = bl_UtilityHelper.GetTimeFormat(mm, ss);
        _timerTxt.text = timeFormat;
    }

    public void AddReward(string label, int summ)
    {
        GameObject line = Instantiate(_linePrefab, _content);
        RewardUI rui = line.GetComponent<RewardUI>();
        rui.SetLabel(label);
        rui.SetSumm(summ);

        // The total keeps growing across calls until ClearRewards resets it.
        _summ += summ;
        _totalSummTxt.text = _summ.ToString();
    }

    public void ClearRewards()
    {
        // Destroy is deferred to the end of the frame, so childCount stays fixed during the loop
        // and indexing by i visits every child.
        for (int i = 0; i < _content.childCount; i++)
        {
            var trans = _content.GetChild(i);
            Destroy(trans.gameObject);
        }
        _summ = 0;
        _totalSummTxt.text = "0";
    }

}
