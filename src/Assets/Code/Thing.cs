/*
 * Keeps each Thing registered with Map.Instance from Awake until it is removed or destroyed.
 * Remove only unregisters when ID isn't -1, and it destroys the GameObject only when not running
 * as a client. Objects whose exact type is Thing are re-enabled 0.1 s later by a coroutine running
 * on the map.
 */
using UnityEngine;
using System.Collections;
using Assets.Code;
using Assets.Code.Maps;

namespace Assets.Code
{
    // Base Thing class that registers itself with the Map.
    public class Thing : MonoBehaviour
    {
        public int ID = -1;
        public bool IsSuperStatic;

        public void Remove()
        {
            if (ID != -1)
            {
                Map.Instance.Remove(this);
            }

            if (CustomNetworkManager.IsClient) return;


            if (gameObject != null) Destroy(gameObject);
              
        }

        protected virtual void Awake()
        {
            // Exact type match, so subclasses skip the delayed activation.
            if (GetType() == typeof(Thing))
            {
                Map.Instance.StartCoroutine(ActivateAfter(gameObject, 0.1f));
            }


            if (Map.Instance != null)
            {
                Map.Instance.Add(this);
            }
        }

        IEnumerator ActivateAfter(GameObject o, float time)
        {
            yield return new WaitForSeconds(time);
            // Unity's overloaded null check also covers objects destroyed during the wait.
            if (o != null) o.SetActive(true);
        }

        protected virtual void OnDestroy()
        {
            if (Application.isPlaying)
            {
                Remove();
            }
        }

    }


}
