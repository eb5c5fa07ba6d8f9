/*
 * Builds analytics events for bonus use, matches, kills, screen changes, purchases, rewarded
 * videos and disconnects, and sends each one through AppMetrica.Instance.ReportEvent with a fixed
 * event name. Every method is static and keeps no state, so calls can come in any order. Each call
 * builds its own parameter dictionary, often nested with the team name as the outer key, and
 * reports it at once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PropHunt
{
    public static class Metrica
    {
        /// <summary>
        /// Members of both enums are sent as text through ToString, so renaming a member changes
        /// the reported value.
        /// </summary>
        public enum PlayerCondition
        {
            dead,
            damaged,
            healthy
        }

        public enum SegueDestination
        {
            shop,
            settings,
            more_games
        }

        public static void BonusUse(int id, bool success)
        {
            // The key is the bonus id as text. For example, id 3 failing gives {"3": "no_money"}.
            var extra = new Dictionary<string, object> { { id.ToString(), success ? "success" : "no_money" } };
            AppMetrica.Instance.ReportEvent("use_bonus", extra);
        }

        public static void MatchStart(Team team, bool newRoom)
        {
            var extra = new Dictionary<string, object> { { team.name(), newRoom ? "new_room" : "old_room" } };
            AppMetrica.Instance.ReportEvent("match_start", extra);
        }

        public static void MatchEnd(Team team, bool won, PlayerCondition condition)
        {
            var teamStatus = new Dictionary<string, object> { { won ? "win" : "lose", condition.ToString() } };
            // A losing Delta player gets the plain string "lose" instead of the nested result map,
            // so the condition is dropped. For example, Delta, won false, dead gives {team name:
            // "lose"}.
            var extra = new Dictionary<string, object>
            {
                {
                    team.name(),
                    team == Team.Delta && !won ? (object)"lose" : teamStatus
                }
            };
            AppMetrica.Instance.ReportEvent("match_end", extra);
        }

        public static void MatchLeave(Team team, RoomState stage, bool alive)
        {
            // A stage that no case matches leaves the section empty.
            var section = string.Empty;
            switch (stage)
            {
                case RoomState.lobby:
                    // Leaving from the lobby is always reported under Team.None, whatever team was
                    // passed in.
                    team = Team.None;
                    section = "lobby";
                    break;
                case RoomState.inGame:
                    section = "match";
                    break;
                case RoomState.finishing:
                    section = "results";
                    break;
            }

            var teamStatus = new Dictionary<string, object> { { section, alive ? "alive" : "dead" } };
            var extra = new Dictionary<string, object>
            {
                { team.name(), teamStatus }
            };
            AppMetrica.Instance.ReportEvent("match_leave", extra);
        }

        public static void Died(Team team)
        {
            var extra = new Dictionary<string, object> { { "team", team.name() } };
            AppMetrica.Instance.ReportEvent("died", extra);
        }

        public static void Kill()
        {
            AppMetrica.Instance.ReportEvent("kill");
        }

        public static void Segue(SegueDestination destination)
        {
            var extra = new Dictionary<string, object> { { "destination", destination.ToString() } };
            AppMetrica.Instance.ReportEvent("segue", extra);
        }

        public static void BuyItem(int id)
        {
            var extra = new Dictionary<string, object> { { "id", id.ToString() } };
            AppMetrica.Instance.ReportEvent("buy_item", extra);
        }

        public static void BuyProduct(int id)
        {
            var extra = new Dictionary<string, object> { { "id", id.ToString() } };
            AppMetrica.Instance.ReportEvent("buy_product", extra);
        }

        public static void RewardedVideo(bool finished, float reward)
        {
            // A cancelled video reports the key "cancelled" with a null value. The reward is sent
            // as text only when the video finished, so finishing with 50 gives {"finished": "50"}.
            var extra = new Dictionary<string, object> { { finished ? "finished" : "cancelled", finished ? reward.ToString() : null } };
            AppMetrica.Instance.ReportEvent("rewarded_video", extra);
        }

        public static void Diconnect(ConnectionError type)
        {
            // Only photon and api errors are reported; any other ConnectionError sends nothing.
            if (type == ConnectionError.photon || type == ConnectionError.api)
            {
                var extra = new Dictionary<string, object> { { "cause", type.ToString() } };
                AppMetrica.Instance.ReportEvent("disconnected", extra);
            }
        }
    }
}
