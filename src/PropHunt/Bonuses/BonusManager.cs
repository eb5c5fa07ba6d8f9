  /*
   * Keeps the full list of bonuses and the player's four equipped slots. Awake fills the slots
   * from the Equipment indexes and sets each equipped bonus's price from Globals.priceConfig by
   * matching bonusId. On the owning client, OnUpdate checks for a slot key each frame and applies
   * that slot's bonus when canApply allows. Remote clients receive the _ApplyBonus RPC and find
   * the bonus in AllBonuses by id, not by slot.
   */
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using PropHunt.Input;
  using UnityEngine;

  namespace PropHunt.Bonuses
  {
      public class BonusManager : bl_MonoBehaviour
      {
          [Serializable]
          public class Equipment
          {
              /// <summary>
              /// Default indexes into AllBonuses for slots 0 to 3, so AllBonuses needs at least
              /// four entries.
              /// </summary>
              public int first  = 0;
              public int second = 1;
              public int third  = 2;
              public int fourth = 3;
          }

          [Header("Bonuses List")]
          public List<BonusBase> AllBonuses = new List<BonusBase>();

          [Header("Equipment")]
          public Equipment m_eqipIds;

          [HideInInspector]
          public List<BonusBase> PlayerEquip = new List<BonusBase>
          {
              null,
              null,
              null,
              null
          };

          protected override void Awake()
          {
              base.Awake();
              MakeEquipment();
          }

          private void MakeEquipment()
          {
              PlayerEquip[0] = AllBonuses[m_eqipIds.first];
              PlayerEquip[1] = AllBonuses[m_eqipIds.second];
              PlayerEquip[2] = AllBonuses[m_eqipIds.third];
              PlayerEquip[3] = AllBonuses[m_eqipIds.fourth];

              foreach (var bonus in PlayerEquip.Where(x => x != null))
              {
                  // First throws when no product has the bonus's id, so every equipped bonusId
                  // needs a price entry.
                  bonus.bonusCost = Globals.priceConfig.products.First(x => x.id == bonus.bonusId).price;
              }
          }

          public override void OnUpdate()
          {
              if (isMine)
              {
                  InputControl();
              }
          }

          private void InputControl()
          {
              var index = -1;
              if (PropHunt.Input.Input.Bonus(out index))
              {
                  // Input gives a slot number starting at 1: key 1 selects PlayerEquip[0].
                  var bonus = PlayerEquip[index - 1];
                  if (bonus.canApply)
                  {
                      bonus.ApplyBonus();
                  }
              }
          }

          [PunRPC]
          public void _ApplyBonus(int bonusId, Dictionary<string, string> parameters)
          {
              // Find returns the first bonus with a matching id.
              AllBonuses.Find(x => x.bonusId == bonusId).ApplyRemote(parameters);
          }

          public void ChangeTo(int eqippedIndex, int allIndex)
          {
              // Leaves the slots unchanged if the chosen bonus is already equipped in any slot, so
              // this call never puts one bonus in two slots.
              if (PlayerEquip.Contains(AllBonuses[allIndex]))
              {
                  return;
              }

              PlayerEquip[eqippedIndex] = AllBonuses[allIndex];
          }

          public BonusBase GetBonusOnListById(int id)
          {
              BonusBase bonus = null;
              // Logs an error and returns null when no bonus has the id.
              if (AllBonuses.Exists(x => x.bonusId == id))
              {
                  bonus = AllBonuses.Find(x => x.bonusId == id);
              }
              else
              {
                  Debug.LogError("Bonus: " + id + " has not been added on this player list.");
              }

              return bonus;
          }
      }
  }
