/*
 * Creates a trigger volume that makes its mollusks hide when a LivingEntity enters. Start ensures
 * a trigger collider exists. OnTriggerEnter calls HideNow on each listed mollusk with a delay from
 * 0 to 0.66 s, set by how well the mollusk's OffsetVector lines up with the entity's forward
 * direction.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Libaries;
using Assets.Code.Maps;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Code.GameLogic.Things
{
    [ExecuteInEditMode]
    public class MolluskSpawner : Thing
    {
        public Mollusk prefab;
        public int AmountToSpawn = 10;
        public float Radius = 2f;
        public bool TerrainOnly;
        public Vector3 additionalRotation = Vector3.zero;
        public Vector3 additionalRandomRotation = Vector3.zero;
        Vector3 Position;

        [SerializeField]
        private List<Mollusk> _mollusks;


        void Start()
        {
            var col = GetComponent<Collider>();
            if (col == null)
            {
                // With no collider present, a sphere of Radius is added; an existing collider
                // keeps its own shape.
                col = gameObject.AddComponent<SphereCollider>();
                (col as SphereCollider).radius = this.Radius;
            }
            col.isTrigger = true;
        }

        void OnTriggerEnter(Collider other)
        {
            LivingEntity x = other.attachedRigidbody.GetComponent<LivingEntity>();
            if (x != null)
            {
                for (int i = 0; i < this._mollusks.Count; i++)
                {
                    Mollusk Tr = _mollusks[i];
                    if (Tr != null)
                    {
                        // dot 1 gives a delay of 0.66 s and dot −1 gives 0, so mollusks whose
                        // offset points against the heading hide first.
                        float dot = Vector3.Dot(x.Forward, Tr.OffsetVector.normalized);
                        Tr.HideNow(0.33f + dot * 0.33f);
                    }
                }
            }
        }
    }
}
