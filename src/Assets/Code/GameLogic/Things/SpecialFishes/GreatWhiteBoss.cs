/*
 * Builds a boss shark that awards a scene-specific achievement when the player's entity dealt the
 * last damage, sometimes swerves away from obstacles found by a short raycast, and eats only large
 * or recently hostile targets. The death handler and CanEatThisTing both read LastDamage.
 */
using Assets.Code.GameLogic.UI.Settings;
using UnityEngine;
using Assets.Code.Things.Foods;
using Assets.Code.UI;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class GreatWhiteBoss : Shark
    {
        /// <summary>
        /// Static, so one quit sets it for every instance; nothing here clears it.
        /// </summary>
        private static bool isShuttingDown = false;
        
        public override bool IsBoss
        {
            get { return true; }
        }

        protected override void Start()
        {
            base.Start();
            OnDeath += () =>
            {
                // Only scenes whose names start with Coral or Great award anything, and deaths
                // after quit are ignored.
                if ((LoadingScreen.SceneName.StartsWith("Coral") || LoadingScreen.SceneName.StartsWith("Great")) && !GreatWhiteBoss.isShuttingDown)
                {
                    if (PlayerController.Instance != null && PlayerController.Instance.CurrentLivingEntity != null && (UnityEngine.Object) this.LastDamage == (UnityEngine.Object) PlayerController.Instance.CurrentLivingEntity)
                    {
                        if (LoadingScreen.SceneName.StartsWith("Coral") && !SteamStatsAndAchievements.IsAchieved(SteamStatsAndAchievements.Achievement.ACH_KING_OF_THE_OCEAN))
                            SteamStatsAndAchievements.Achieve(SteamStatsAndAchievements.Achievement.ACH_KING_OF_THE_OCEAN);
                        if (LoadingScreen.SceneName.StartsWith("Great") && !SteamStatsAndAchievements.IsAchieved(SteamStatsAndAchievements.Achievement.ACH_MEGALODON))
                            SteamStatsAndAchievements.Achieve(SteamStatsAndAchievements.Achievement.ACH_MEGALODON);
                    }
                }
            };
        }

        private void OnApplicationQuit()
        {
            isShuttingDown = true;
        }

        protected override void DodgeObtacle()
        {
            RaycastHit raycastHit1;
            // Continues on about 70% of calls. The integer Random.Range(-1, 1) yields -1 or 0, so
            // the ray leans only toward negative axes. At Scale 2 and Magnitude 0 the ray is 6
            // units long.
            if (Random.Range(0f, 100f) >= 70f || !Physics.Raycast(new UnityEngine.Ray(this.Position, this.Forward + new Vector3((float) Random.Range(-1, 1), (float) Random.Range(-1, 1), (float) Random.Range(-1, 1))), out raycastHit1, 2.5f * this.Scale + 1f + Magnitude, 256))
                return;
            Vector3 normal = raycastHit1.normal;
            TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(normal, Vector3.up), 10f);

            // Each RotateTowards turns at most 10 degrees, so one hit can turn the target up to 20
            // degrees.
            TargetRotation = Quaternion.RotateTowards(this.TargetRotation, Quaternion.LookRotation(normal, Vector3.down), 10f);
        }
        public override bool CanEatThisTing(ActiveThing thing)
        {
            if (thing == null)
                return false;
            // Checked before the species test, so a great white that hit it last is still edible.
            if ((UnityEngine.Object) LastDamage == (UnityEngine.Object) thing)
                return true;
            if (thing is GreatWhiteBoss || thing is GreatWhite)
                return false;
            // A dead entity at Scale 1.0 passes and a live one does not.
            if (((double) thing.Scale > 1.7000000476837158 || (double) thing.Scale > 0.899999976158142 && thing.Dead) && thing is LivingEntity
                || (thing is Meat && (thing as Meat).BonusValue > 30f))
                return true;
            return false;
        }
    }
}
