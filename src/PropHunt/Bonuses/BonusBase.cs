  /*
   * Defines a bonus that a player buys and uses during a match. ApplyBonus gets the parameters
   * from GetBonusParams, runs ApplyLocal with them, and sends the same bonusId and parameters to
   * the other players through the "_ApplyBonus" RPC. It then sends a server request, adds the
   * first reward it returns to the player's money, and reports success or failure to Metrica.
   */
  using System.Collections.Generic;
  using PropHunt.Api;
  using RSG;
  using UnityEngine;

  namespace PropHunt.Bonuses
  {
      public abstract class BonusBase : bl_MonoBehaviour
      {
          [SerializeField] private PhotonView _photonView;
          protected bool              _active = true;
          /// <summary>
          /// Price of the bonus in game.
          /// </summary>
          public int bonusCost;
          public int bonusId;

          /// <summary>
          /// Code to execute on the other players' games.
          /// </summary>
          public abstract void ApplyRemote(Dictionary<string, string> parameters);

          public abstract void ApplyLocal(Dictionary<string, string> parameters);

          public abstract Dictionary<string, string> GetBonusParams();

          public virtual bool canApply
          {
              // Money must be at least bonusCost: with a cost of 50, money 50 passes and money 49
              // fails.
              get => _active && !(PlayerInfo.Instance.money < bonusCost);
          }

          protected virtual void Start()
          {
              // Each bonus object starts hidden.
              gameObject.SetActive(false);
          }

          public void ApplyBonus()
          {
              var pars = GetBonusParams();
              ApplyLocal(pars);

              // Only other clients get this call, so the sender does not run the bonus twice.
              // BonusManager._ApplyBonus looks up the bonus by this id on their side.
              _photonView.RPC("_ApplyBonus", PhotonTargets.Others, bonusId, pars);
              _SendRequest();
          }

          private void _SendRequest()
          {
              var param = new Dictionary<string, string>();
              param["eventId"] = bonusId.ToString();

              ApiManager.SendRequest<Reward[]>(Request.action, param)
                  .Then(x =>
                   {
                       var reward = x[0];
                       // Only the first reward counts. Its value becomes a loss when increase is
                       // false: value 30 with increase false subtracts 30 from money.
                       var money  = reward.value * (reward.increase ? 1 : -1);
                       PlayerInfo.Instance.money += money;

                       Metrica.BonusUse(bonusId, success: true);
                   })
                  .Catch(e =>
                   {
                       Metrica.BonusUse(bonusId, success: false);
                   });
          }
      }
  }
