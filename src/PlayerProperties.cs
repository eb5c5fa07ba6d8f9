using ExitGames.Client.Photon;

/// <summary>
/// Extension accessors for Photon player custom properties, in the manner of RoomProperties.
/// </summary>
public static class PlayerProperties
{
    private static T _GetProperty<T>(PhotonPlayer player, string propName, T defaultVal)
    {
        if (player.CustomProperties.ContainsKey(propName))
            return (T) player.CustomProperties[propName];

        return defaultVal;
    }

    private static void _SetProperty<T>(PhotonPlayer player, string propName, T val)
    {
        Hashtable hashtable = new Hashtable();
        hashtable[propName] = val;
        player.SetCustomProperties(hashtable);
    }

    public static Team GetPlayerTeam(this PhotonPlayer player)
    {
        return _GetProperty(player, Keys.Team, Team.None);
    }

    public static void SetTeam(this PhotonPlayer player, Team team)
    {
        _SetProperty(player, Keys.Team, team);
    }

    public static bool GetPlaying(this PhotonPlayer player)
    {
        return _GetProperty(player, Keys.Playing, false);
    }

    public static void SetPlaying(this PhotonPlayer player, bool playing)
    {
        _SetProperty(player, Keys.Playing, playing);
    }

    public static bool IsReady(this PhotonPlayer player)
    {
        return _GetProperty(player, Keys.Ready, false);
    }

    public static int GetKills(this PhotonPlayer player)
    {
        return _GetProperty(player, Keys.Kills, 0);
    }

    public static void SetKills(this PhotonPlayer player, int kills)
    {
        _SetProperty(player, Keys.Kills, kills);
    }

    public static int GetDeaths(this PhotonPlayer player)
    {
        return _GetProperty(player, Keys.Deaths, 0);
    }

    public static void SetDeaths(this PhotonPlayer player, int deaths)
    {
        _SetProperty(player, Keys.Deaths, deaths);
    }

    public static string NickNameAndRole(this PhotonPlayer player)
    {
        // The role is the player's part in the round: Delta hide as props, Recon hunt them.
        switch (player.GetPlayerTeam())
        {
            case Team.Delta:
                return player.NickName + " (prop)";
            case Team.Recon:
                return player.NickName + " (hunter)";
            default:
                return player.NickName;
        }
    }

    /// <summary>
    /// Runs once the player has loaded the level: no score, not playing yet, and ready, which
    /// RoomLobby waits for. All keys go in one update. The team stays, as the next round swaps it.
    /// </summary>
    public static void ResetProperties(this PhotonPlayer player)
    {
        Hashtable ht = new Hashtable();
        ht.Add(Keys.Kills, 0);
        ht.Add(Keys.Deaths, 0);
        ht.Add(Keys.Playing, false);
        ht.Add(Keys.Ready, true);
        player.SetCustomProperties(ht);
    }

    public class Keys
    {
        public const string Team = "Team";
        public const string Kills = "Kills";
        public const string Deaths = "Deaths";
        public const string Playing = "Playing";
        public const string Ready = "Ready";
        public const string Ping = "Ping";
    }
}
