/*
 * Plays a timed particle burst. Emit turns emission and the renderer on. A coroutine turns
 * emission off after the given time, then hides the renderer 2.5 seconds later.
 */
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Extensions
{
    public class SprintBoostRenderer : DetailRenderer
    {
        public ParticleSystem PS;

        void OnEnable()
        {
            var em = PS.emission;
            em.enabled = false;
        }

        public void Emit(float time)
        {

            var em = PS.emission;
            PS.GetComponent<ParticleSystemRenderer>().enabled = true;
            em.enabled = true;
            // Stopping older coroutines lets a new Emit restart the timer instead of being cut
            // short by an earlier one.
            StopAllCoroutines();
            StartCoroutine(DisableEmission(time));
        }

        System.Collections.IEnumerator DisableEmission(float time)
        {
            yield return new WaitForSeconds(time);

            var em = PS.emission;
            em.enabled = false;

            yield return new WaitForSeconds(2.5f);
            PS.GetComponent<ParticleSystemRenderer>().enabled = false;

        }
    }
}
