using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The level's UI hub: team counts, messages, the player popup, the take-shape hint and the
/// round's rewards.
/// </summary>
public class GameUI : MonoBehaviour
{
    private static GameUI _instance;

    // Found on first use, as other objects' Awake may ask before this one's has run.
    public static GameUI Instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<GameUI>();
            return _instance;
        }
    }

    public SpectatorUI SpectatorUI;
    public Text Team1ScoreText;
    public Text Team2ScoreText;

    public Text m_constantMessageText;
    public FeedUI m_systemFeed;
    public GameObject m_scoreboardPopUp;
    public Text m_scoreboardText;
    public Text m_shapeText;
    public FinalUI m_finalUI;
    public KillFeedUI m_killFeed;
    public KillcamUI m_killcam;

    void OnEnable()
    {
        bl_EventHandler.OnKillFeed += m_killFeed.AddLine;
        bl_EventHandler.OnKillFeed += _ShowKillcam;
    }

    void OnDisable()
    {
        bl_EventHandler.OnKillFeed -= m_killFeed.AddLine;
        bl_EventHandler.OnKillFeed -= _ShowKillcam;
    }

    // The local player's death shows who killed it.
    void _ShowKillcam(KillFeed feed)
    {
        if (feed.Killed != PhotonNetwork.player.NickName) return;
        m_killcam.SetKillerName(feed.Killer);
        m_killcam.UpdateTargetName(feed.Killed);
        m_killcam.gameObject.SetActive(true);
    }

    public void SetConstantMessage(string message)
    {
        m_constantMessageText.text = message;
        m_constantMessageText.gameObject.SetActive(true);
    }

    public void HideConstantMessage()
    {
        m_constantMessageText.gameObject.SetActive(false);
    }

    // NaN keeps the feed line's own show time.
    public void AddSystemMessage(string message, float time)
    {
        m_systemFeed.AddLine(message, time);
    }

    public void OpenScoreboardPopUp(bool open, PhotonPlayer player)
    {
        m_scoreboardPopUp.SetActive(open);
        if (open)
        {
            m_scoreboardText.text = string.Format("{0}\nkills: {1}\ndeaths: {2}",
                player.NickName, player.GetKills(), player.GetDeaths());
        }
    }

    public void SetShape(bool show)
    {
        m_shapeText.text = GameTexts.TakeShape;
        m_shapeText.gameObject.SetActive(show);
    }

    public void SetRewards(Reward[] rewards)
    {
        m_finalUI.gameObject.SetActive(true);
        m_finalUI.ClearRewards();
        foreach (var reward in rewards)
        {
            m_finalUI.AddReward(reward.label, reward.value * (reward.increase ? 1 : -1));
        }
        m_finalUI.SetRoundResult(bl_GameManager.WonTeam == PhotonNetwork.player.GetPlayerTeam());
        StartCoroutine(_CountDown(PhotonNetwork.room.GetMatchResultDuration()));
    }

    // The results stay up for the room's MatchResult seconds, until the next level loads.
    IEnumerator _CountDown(int seconds)
    {
        for (; seconds >= 0; seconds--)
        {
            m_finalUI.SetTimeLeft(seconds);
            yield return new WaitForSeconds(1f);
        }
    }
}
