/*
 * Keeps up to MaxCount copies of the ToSpawn food prefab alive near this object, adding one
 * whenever the cap is not reached and the countdown runs out. Update first drops destroyed entries
 * from _spawned, then counts actualDelay down. Spawn instantiates the copy at a random offset
 * within a cube of half-size radius and passes it to NpcGenerator.NetworkSpawn.
 */
using Assets.Code.Maps;
using Assets.Code.Things;
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Code.GameLogic.Things
{
    public class PassiveSpawn : MonoBehaviour
    {
        public float Delay = 60;
        public Food ToSpawn;
        public int MaxCount = 1;
        float actualDelay;
        protected List<Food> _spawned;
        public float radius = 0;

        protected virtual void Start()
        {
            _spawned = new List<Food>();
            // The first spawn comes after a random part of Delay: between 0 and 60 s with the
            // default value.
            actualDelay = Random.Range(0f, Delay);
            if (CustomNetworkManager.IsServer)
            {
                this.enabled = false;
                gameObject.SetActive(false);
            }
        }
        private void OnEnable()
        {
            if (timeDeactivated > 0)
            {
                // The time spent disabled counts toward the countdown. timeDeactivated stays -1
                // until the first disable, so the first enable skips this.
                actualDelay -= (Time.time - timeDeactivated);
            }
        }
        float timeDeactivated = -1;
        private void OnDisable()
        {
            timeDeactivated = Time.time;
        }

        protected virtual void Update()
        {
            _spawned.RemoveAll(f => f == null);
            if (_spawned.Count >= MaxCount)
            {
                // While the cap is reached, the timer is held at a full Delay, so the next copy
                // appears Delay seconds after a slot frees.
                actualDelay = Delay;
                return;
            }
            actualDelay -= Time.deltaTime  ;
            if (actualDelay < 0)
            {
                // Delay is added rather than assigned, so an overshoot carries over: -0.2 becomes
                // 59.8 with Delay 60.
                actualDelay += Delay;
                Spawn();
            }
        }

        protected virtual void Spawn()
        {
            Food food = Instantiate(ToSpawn.gameObject, transform.position + new Vector3(Random.Range(-radius, radius), Random.Range(-radius, radius), Random.Range(-radius, radius)), Quaternion.identity).GetComponent<Food>();
            food.name += " " + _spawned.Count;
            _spawned.Add(food);
            Assets.Code.Maps.NpcGenerator.NetworkSpawn(food);
        }
    }
}
