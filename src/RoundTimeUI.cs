/*
 * Shows the scene's bl_RoundTime time as minutes and seconds on each OnUpdate, and shows nothing
 * if Start found no such object.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoundTimeUI : bl_MonoBehaviour
{
    [SerializeField] private Text _timeTxt;

    private bl_RoundTime _roundTime;

    void Start()
    {
        _roundTime = FindObjectOfType<bl_RoundTime>();
    }

    public override void OnUpdate()
    {
        if (_roundTime != null)
        {
            TimeControll();
        }
    }

    /// <summary>
    /// 修改文本
    /// </summary>
    void TimeControll()
    {
        int secsPerMinute = 60;

        // The time is rounded up first, so 125.2 becomes 126 and gives 2 minutes 6 seconds;
        // minutes wrap after 59.
        float time = Mathf.CeilToInt(_roundTime.CurrentTime);
        int seconds = Mathf.FloorToInt(time % secsPerMinute);
        int minutes = Mathf.FloorToInt(time / secsPerMinute % secsPerMinute);

        string currentTime = bl_UtilityHelper.GetTimeFormat(minutes, seconds);
        _timeTxt.text = currentTime;
    }
}
