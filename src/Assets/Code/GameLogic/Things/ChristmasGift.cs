/*
 * Gift that reacts once to a player touching it: it plays its parent's animation and, three
 * seconds later, grants its Steam achievement if not already earned.
 */
using System.Collections;
using Assets.Code.GameLogic.UI;
using Assets.Code.Maps;
using Steamworks;
using UnityEngine;

namespace Assets.Code.GameLogic.Things
{
    public class ChristmasGift : MonoBehaviour
    {
        public SteamStatsAndAchievements.Achievement Achievement;

        private void OnCollisionEnter(Collision collision)
        {
            // Disabling the component below makes later collisions return here.
            if(!enabled)return;
            if (collision.rigidbody == null) return;
            PlayerController p = collision.rigidbody.GetComponent<PlayerController>();
            if (p != null)
            {
                enabled = false;
                GetComponentInParent<Animation>().Play();
                if (!SteamStatsAndAchievements.IsAchieved(Achievement))
                    Map.Instance.StartCoroutine(DelayAction(3, () =>
                    {
                        if (!SteamStatsAndAchievements.IsAchieved(Achievement))
                            SteamStatsAndAchievements.Achieve(Achievement);
                    }));

            }
        }


        public static IEnumerator DelayAction(float f, System.Action a)
        {
            yield return new WaitForSeconds(f);
            try
            {
                // Any exception from the action is swallowed, so a failure ends the coroutine
                // quietly.
                a();
            }
            catch (System.Exception)
            {
            }
        }
    }
}
