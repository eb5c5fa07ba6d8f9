// Stand-in for the FPS kit's bl_EventHandler, KillFeed and bl_KillFeedUI: the kit's game events and the kill feed line.
using System;
using UnityEngine;
using UnityEngine.UI;

public static class bl_EventHandler
{
    public static event Action OnRoundEnd;
    public static event Action<int> OnChangeWeapon;
    public static event Action<KillFeed> OnKillFeed;

    public static void KillEvent(string killer, string killed, string how, string team, int gunID, int headShot)
    {
        OnKillFeed?.Invoke(new KillFeed
        {
            Killer = killer,
            Killed = killed,
            HowKilled = how,
            Team = team,
            GunID = gunID,
            HeadShot = headShot,
        });
    }

    public static void RoundEnd()
    {
        OnRoundEnd?.Invoke();
    }

    public static void ChangeWeapon(int gunID)
    {
        OnChangeWeapon?.Invoke(gunID);
    }
}

public class KillFeed
{
    public string Killer;
    public string Killed;
    public string HowKilled;
    public string Team;
    public int GunID;
    public int HeadShot;
}

public class bl_KillFeedUI : MonoBehaviour
{
    public Text m_Text;
    public float m_ShowTime = 7f;

    public void Init(KillFeed feed)
    {
        // A feed with no victim is a plain notice ("door opened").
        m_Text.text = string.IsNullOrEmpty(feed.Killed)
            ? feed.HowKilled
            : string.Format("{0} [{1}] {2}", feed.Killer, feed.HowKilled, feed.Killed);
        Invoke(nameof(_Hide), m_ShowTime);
    }

    private void _Hide()
    {
        Destroy(gameObject);
    }
}
