/*
 * Porch is a Predator with its own feeding and fear rules, and it adds no networked state. Once
 * its Stomach is above 0.25, what it may eat is decided here in full, without the Predator checks.
 */
using System;
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Things.Foods;
using DigitalSalmon;
using UnityEngine;
using UnityEngine.Networking;
using XInputDotNetPure;
using Object = UnityEngine.Object;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Porch : Predator
    {
        /// <summary>
        /// A Baby is judged by its adult fish type, so Porch never eats its own young. Past a
        /// quarter stomach it needs another species that it can swallow whole or that is its
        /// preferred food, and never an egg that would hatch a Porch.
        /// </summary>
        public override bool CanEatThisTing(ActiveThing thing)
        {
            if(thing is Baby)
            {
                return (thing as Baby).AdultFish.GetType() != GetType();
            }
            if(thing != null && Stomach > 0.25f)
            {
                return thing.GetType() != GetType() && (CanBeSwallowedWhole(thing) || thing.GetType() == PrefFoodType) && !(thing is EggSphere && (thing as EggSphere).ToHatchAdultType == GetType());
            }
            return base.CanEatThisTing(thing);
        }

        /// <summary>
        /// A Pike always scares a Porch, even where the Predator rules would not.
        /// </summary>
        public override bool ShouldGetScared(LivingEntity other)
        {
            if(other is Pike)
            {
                return true;
            }
            return base.ShouldGetScared(other);
        }

        #region UNET
        private void UNetVersion() {}

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            // The result always equals the base result, because no state of its own is written.
            bool flgRet = false;
            bool flg = base.OnSerialize(writer, forceAll);
            return flgRet | flg;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
        #endregion
    }
}
