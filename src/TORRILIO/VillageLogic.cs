/*
 * Village scene logic that loads a player's NPCs and house after the normal scene load. The static
 * villageOwner chooses whose village is shown; if it is unset the self player is used, and that
 * choice is kept for later loads. Once loading ends, the house and its NPC slot are stored and
 * pushed to data bindings by name.
 */
using NorneFen;
using System;
using System.Collections;
using UnityEngine;

namespace TORRILIO
{
  public class VillageLogic : TownLogic
  {
    public static Player villageOwner;
    [NonSerialized]
    [DataObservable]
    public House house;
    /// <summary>The house's NPC slot, which stays with the house between visits.</summary>
    [NonSerialized]
    [DataObservable]
    public NPCSlot npcSlot;

    public static new VillageLogic instance
    {
      get
      {
        return TownLogic.instance as VillageLogic;
      }
    }

    protected override void Awake()
    {
      base.Awake();
    }

    protected override IEnumerator ProcessLoad()
    {
      if (!villageOwner)
        villageOwner = D.selfPlayer;

      yield return base.ProcessLoad();

      if (villageOwner)
      {
        villageOwner.LoadNPCs();
        // Waits only while both network data and NPCs are loading, so either one finishing ends
        // the wait.
        while (villageOwner.IsLoadingNetworkData() && villageOwner.isLoadingNPCs)
          yield return null;

        villageOwner.LoadHouse();
        while (villageOwner.isLoadingHouse)
          yield return null;
        house = villageOwner.house;
        this.UpdateData("house", house);
        npcSlot = house ? house.GetComponentInChildren<NPCSlot>() : null;
        this.UpdateData("npcSlot", npcSlot);
      }
    }
  }
}
