/*
 * Loads every ThingAction prefab under Resources/ThingActions once and indexes it by its _Type;
 * Spawn instantiates a fresh copy.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Assets.Code.GameLogic.Things.Actions
{
    public static class ThingActions
    {
        static Dictionary<ThingAction.Type, ThingAction> dic;
        static ThingActions()
        {
            dic = new Dictionary<ThingAction.Type, ThingAction>();
            // Two prefabs with the same _Type make Dictionary.Add throw during static
            // initialisation.
            foreach (ThingAction a in Resources.LoadAll<ThingAction>("ThingActions"))
                dic.Add(a._Type, a);
        }
        public static ThingAction Spawn(ThingAction.Type t) 
        {return Object.Instantiate(dic[t].gameObject).GetComponent<ThingAction>(); }
    }
}
