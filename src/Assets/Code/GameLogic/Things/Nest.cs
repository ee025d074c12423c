/*
 * Tracks nests in static registries: each nest adds itself to TotalNests on Start, and setting
 * OwnerType files it in AllNests under that type and moves it out of its previous type's list. In
 * the editor, gizmo drawing creates an entrance child when none is assigned, draws a line to it,
 * and records its distance from the nest.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Code.GameLogic.Things
{
    public class Nest : ActiveThing
    {
        public static List<Nest> TotalNests;
        public static Dictionary<System.Type, List<Nest>> AllNests;

        public NestEntrance Entrance;

        public System.Type OwnerType
        {
            get { return _ownerType; }
            // Removes the nest from its old type's list before adding it to the new one, and
            // creates that list on first use, so a nest sits in at most one AllNests list.
            // Assigning null only removes it.
            set
            {
                if (value != null)
                {
                    if (_ownerType != null) AllNests[_ownerType].Remove(this);
                    if (!AllNests.ContainsKey(value)) AllNests.Add(value, new List<Nest>());
                    AllNests[value].Add(this);
                }
                else
                {
                    if (_ownerType != null)
                        AllNests[_ownerType].Remove(this);
                }

                _ownerType = value;
            }
        }

        public NestType Type;
        public List<LivingEntity> Owners = new List<LivingEntity>();
        private System.Type _ownerType;
        public float distance = 5;
        protected override void Start()
        {
            base.Start();
            TotalNests.Add(this);
        }

        void OnDrawGizmos()
        {
            if (Entrance == null)
            {
                Entrance = new GameObject("entrance").AddComponent<NestEntrance>();
                Entrance.transform.parent = transform;
                Entrance.transform.localPosition = Vector3.up;
            }
            Gizmos.DrawLine(Entrance.transform.position, transform.position);
            // Recomputed on every gizmo draw, so the value follows the entrance as it is moved in
            // the editor.
            distance = Vector3.Distance(Entrance.transform.position, transform.position);
            // The sphere radius grows with the enum value: small gives 2 and large gives 4.
            Gizmos.DrawSphere(transform.position, 1f + 1f * (int)Type);
        }

        public enum NestType
        {
            small = 1,
            medium = 2,
            large = 3
        }
    }
}

public class NestEntrance : MonoBehaviour
{
}
