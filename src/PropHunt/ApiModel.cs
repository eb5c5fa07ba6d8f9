/*
 * Defines the data types filled from server JSON: the player profile, advert weights per event,
 * gameplay settings with per-scene overrides, and product prices. Types derived from
 * ResponseObject are checked after deserialization, and a field marked InitRequired that is still
 * at its default leaves the object uninitialized. GameConfigServer keeps a copy of its own
 * deserialized values as the default. It builds each scene's config from that copy plus the
 * scene's override entries, and RoomProps packs the result into a Photon hashtable.
 */
using System;
using PropHunt;
using System.Linq;
using UnityEngine;
using System.Reflection;

/// <summary>
/// ResponseObject.OnAfterDeserialize reads this through reflection: a marked field equal to its
/// type's default (null, 0, false) makes the object count as uninitialized.
/// </summary>
[AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = true)] sealed class InitRequiredAttribute : Attribute {}

[Serializable]
public class PlayerInfo : ResponseObject
{    
    [InitRequired] //this field is required
    public string username;
    public int uid;
    public string token;
    public int money;
    public UserStatus Status; 
    [SerializeField]
    private int status;
    public int propGames;
    public int propWins;
	public int propAlive;
	public int propDeath;
    public int huntGames;
    public int huntWins;
	public int huntKills;
	public int huntAlive;
    public int[] weapons;
    public int[] skins;
    public string ip;

    public PlayerInfo() : base()
    {
        // Each new PlayerInfo replaces the static Instance, so Instance holds the most recently
        // constructed one.
        Instance = this;
    }

    public override void OnAfterDeserialize()
    {
        base.OnAfterDeserialize();

        // Maps the raw int from the JSON: 1 is banned, 2 admin and 3 moder; any other value leaves
        // Status unchanged.
        switch (status)
        {
            case (1):
                Status = UserStatus.banned;
                break;
            
            case (2):
                Status = UserStatus.admin;
                break;

            case (3):
                Status = UserStatus.moder;
                break;
        }
    }

    public static PlayerInfo Instance = null;

    public override string ToString()
    {
        var s = base.ToString();
        s += "(" + username + ")";
        return s;
    }
}

namespace PropHunt
{
    /// <summary>
    /// AdManager picks the entry whose eventName matches the event being raised.
    /// </summary>
    public class AdvertConfig
    {
        public EventAdverts[] eventConfigs;
    }

    [Serializable] 
    public class EventAdverts : ResponseObject
    {
        [InitRequired] //this field is required
        public string eventName;
        /// <summary>
        /// interstitial, rewarded and off are relative weights summed for each roll; banner is a
        /// percentage rolled on its own.
        /// </summary>
        public int interstitial;
        public int rewarded;
        public int off;
        public int banner;

        public override string ToString()
        {
            var str = "event: " + eventName;
            str += "\ninter: " + interstitial;
            str += "\nrewarded: " + rewarded;
            str += "\noff: " + off;
            str += "\nbanner: " + banner + "\n";
            return str;
        }
    }

    [Serializable]
    public class CompleteConfig
    {
        public GameConfigServer gameplay;
        public Product[] prices;
    }

    public class GameConfig : ResponseObject
    {
        public int lobbyTime;
        public int startDelay;
        /// <summary>
        /// A matchTime of 0 leaves the config uninitialized, and inside an ApiResponse it is then
        /// dropped to null.
        /// </summary>
        [InitRequired] //this field is required
        public int matchTime;
        public int matchResults;
        public int personalResults;
        public float teamRatio;
        public int maxRoomPlayers;
        public int minGamePlayers;

        public GameConfig() : base() { }

        //copy
        public GameConfig(GameConfig toCopy) : base()
        {
            // Only the eight settings are copied; the copy's initialized flag stays false from the
            // base constructor.
            this.lobbyTime = toCopy.lobbyTime;
            this.startDelay = toCopy.startDelay;
            this.matchTime = toCopy.matchTime;
            this.matchResults = toCopy.matchResults;
            this.personalResults = toCopy.personalResults;
            this.teamRatio = toCopy.teamRatio;
            this.maxRoomPlayers = toCopy.maxRoomPlayers;
            this.minGamePlayers = toCopy.minGamePlayers;
        }

        /// <summary>
        /// Sets a public field by name. An int field takes the value truncated, so matchTime with
        /// 120.9 becomes 120; a float field takes it as is; fields of other types are left alone. A
        /// name that matches no public field makes GetField return null, and the type check then
        /// throws NullReferenceException.
        /// </summary>
        public void Override(string propertyName, float value)
        {
            var finfo = this.GetType().GetField(propertyName);
            if (finfo.FieldType == typeof(int))
            {
                finfo.SetValue(this, (int)value);
            }
            else if (finfo.FieldType == typeof(float))
            {
                finfo.SetValue(this, value);
            }
        }

        public override string ToString()
        {
            var str = "lobbyTime: " + lobbyTime;
            str += "\nstartDelay: " + startDelay;
            str += "\nmatchTime: " + matchTime;
            str += "\nmatchResults: " + matchResults;
            str += "\npersonalResults: " + personalResults;
            str += "\nteamRatio: " + teamRatio;
            str += "\nmaxRoomPlayers: " + maxRoomPlayers;
            str += "\nminGamePlayers: " + minGamePlayers + "\n";
            return str;
        }
    }

    [Serializable]
    public class GameConfigServer : GameConfig
    {
        /// <summary>
        /// Not serialized; it is filled only in OnAfterDeserialize from the values just read.
        /// </summary>
        private GameConfig _default;
        [SerializeField]
        private SceneOverride[] overrides;

        public GameConfigServer() : base() { }

        public GameConfig GetDefaultConfig()
        {
            return _default;
        }

        public GameConfig GetConfigForScene(int buildId)
        {
            //start with the default config
            GameConfig toReturn = new GameConfig(_default);

            //check if there are overrides
            if (overrides != null)
            {
                // Only the first override for the scene is used. With a default matchTime of 300
                // and scene 2 overriding it to 180, scene 2 gets 180 and every other scene 300.
                var o = overrides.Where(x => x.sceneId == buildId).FirstOrDefault();
                if (o != null)
                {
                    foreach (var item in o.values)
                    {
                        toReturn.Override(item.key, item.value);
                    }
                }
            }

            return toReturn;
        }

        public override string ToString()
        {
            var str = base.ToString();
            str += "overrides: ";
            if (overrides == null)
                str += "empty";
            else
            {
                str += "\n";
                foreach (var o in overrides)
                {
                    str += "  " + o.sceneId + ":\n";
                    foreach (var v in o.values)
                        str += "    " + v.key + " : " + v.value + "\n";
                }
            }

            return str;
        }

        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();

            // Runs after the base check, so the snapshot holds the deserialized values that
            // GetConfigForScene copies; overrides act on copies and never change it.
            _default = new GameConfig(this);
        }

        /// <summary>
        /// Packs six of the settings under fixed keys; teamRatio and maxRoomPlayers are not
        /// included.
        /// </summary>
        public ExitGames.Client.Photon.Hashtable RoomProps(int sceneId)
        {
            var config = GetConfigForScene(sceneId);
            var ret = new ExitGames.Client.Photon.Hashtable();
            
            ret.Add("RoundTime", config.matchTime);
            ret.Add("LobbyTime", config.lobbyTime);
            ret.Add("StartDelay", config.startDelay);
            ret.Add("MatchResult", config.matchResults);
            ret.Add("PersResult", config.personalResults);
            ret.Add("MinPlayers", config.minGamePlayers);

            return ret;
        }

        [Serializable]
        public class SceneOverride 
        {
            public int sceneId;
            public OverrideItem[] values;
        }

        [Serializable]
        public class OverrideItem
        {
            public string key;
            public float value;
        }
    }

    public class PriceConfig
    {
        public Product[] products;
    }

    [Serializable]
    public class Product
    {
        public int id;
        public string name;
        public int price;

        public override string ToString()
        {
            var str = "id: " + id;
            str += "\nname: " + name;
            str += "\nprice: " + price + "\n";
            return str;
        }
    }
}
