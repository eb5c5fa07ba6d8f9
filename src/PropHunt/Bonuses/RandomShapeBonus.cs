using System.Collections.Generic;
using System.Globalization;
using PropHunt.Bonuses.Effects;
using UnityEngine;

namespace PropHunt.Bonuses
{
    /// <summary>
    /// Turns the player into a random prop of the level and holds it still for a while.
    /// </summary>
    public class RandomShapeBonus : BonusBase
    {
        [SerializeField] private PropController _player;
        public float m_duration = 5f;

        public override Dictionary<string, string> GetBonusParams()
        {
            return new Dictionary<string, string>
            {
                ["prop"] = SceneProps.GetInstance().GetRandomProp().GetName(),
                ["time"] = m_duration.ToString(CultureInfo.InvariantCulture)
            };
        }

        public override void ApplyLocal(Dictionary<string, string> parameters)
        {
            _player.ChangeShape(parameters["prop"]);
            _Lock(parameters);
        }

        // The remote copy follows the shape through its serialized skin name.
        public override void ApplyRemote(Dictionary<string, string> parameters)
        {
            _Lock(parameters);
        }

        private void _Lock(Dictionary<string, string> parameters)
        {
            ShapeLockEffect.Put(_player.gameObject, float.Parse(parameters["time"], CultureInfo.InvariantCulture));
        }
    }
}
