/*
 * Town scene logic that, on Awake, removes the path mover from an already existing self
 * character's actor; everything else follows SceneLogic.
 */
using NorneFen;
using UnityEngine;

namespace TORRILIO
{
  public class TownLogic : SceneLogic
  {
    public static new TownLogic instance
    {
      get
      {
        return SceneLogic.instance as TownLogic;
      }
    }

    protected override void Awake()
    {
      base.Awake();

      if(D.selfCharacter && D.selfCharacter.actor)
      {
        D.selfCharacter.actor.RemovePathMover();
      }
    }
  }
}
