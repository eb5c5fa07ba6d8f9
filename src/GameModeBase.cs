/*
 * Base that game modes extend with round-end and winner rules.
 */
using UnityEngine;

public abstract class GameModeBase : bl_MonoBehaviour
{
    public abstract bool ShouldFinishRound();
    public abstract Team GetWinnerTeam();
    public virtual void Restart()
    {
    }
}
