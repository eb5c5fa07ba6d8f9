using UnityEngine;

namespace PropHunt.Bonuses.Effects
{
    /// <summary>
    /// Keeps the player in its shape and in place: no taking a skin, moving or turning until it
    /// removes itself.
    /// </summary>
    public class ShapeLockEffect : MonoBehaviour, IStopShapingEffect, IStopMovementEffect, IStopRotationEffect
    {
        public static void Put(GameObject player, float seconds)
        {
            Destroy(player.AddComponent<ShapeLockEffect>(), seconds);
            Debug.Log("shape locked for " + seconds + " s");
        }

        private void OnDestroy()
        {
            Debug.Log("shape lock over");
        }
    }
}
