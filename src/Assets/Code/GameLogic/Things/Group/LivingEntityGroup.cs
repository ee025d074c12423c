/*
 * Keeps a set of living entities moving together as a Unity component: members join directly or
 * from a merged group, and each physics step recomputes a shared heading and center blended with
 * the leader's. It also drops members that stray, die or become null. The largest-scale member
 * becomes leader unless PermanentLeader pins the current one. Density follows the member count.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Group
{
	public class LivingEntityGroup : MonoBehaviour
	{
		public const int MAX = 5;
		public GroupState state = GroupState.Normal;
		private LivingEntity _leader;
		private readonly List<LivingEntity> _LivingEntityes = new List<LivingEntity>();

		public float DensityIntensity = 0.3f;
		private int SingleTestPTR;
		private Nest _nest;

		public enum GroupState : int
		{
			Normal,
			DontEat
		}

		public static void CreateGroup(LivingEntity f1, LivingEntity f2)
		{
			var flock = new GameObject("Group").AddComponent<LivingEntityGroup>();

			flock.AddLivingEntity(f1);
			flock.AddLivingEntity(f2);
		}

		public static void MergeGroups(LivingEntityGroup f1, LivingEntityGroup f2)
		{
			// Walks backwards because each add also takes the entity out of f2's list, shrinking
			// it under the loop.
			for (int i = f2._LivingEntityes.Count - 1; i >= 0; i--)
			{
				if (f2._LivingEntityes[i] != null)
				{
					f1.AddLivingEntity(f2._LivingEntityes[i]);
				}
			}

			Destroy(f2.gameObject);
		}

		public Formation Formation
		{
			get; set;
		}

		public LivingEntity Leader
		{
			get { return _leader; }
			set { _leader = value; }
		}

		public void AddLivingEntity(LivingEntity f)
		{
			// Adding before leaving the old group means re-adding a current member still leaves
			// one entry, since List.Remove drops only the first match.
			_LivingEntityes.Add(f);

			if (f.Group != null)
			{
				f.Group.RemoveLivingEntity(f);
			}

			f.Group = this;

			if (!PermanentLeader)
			{
				if (Leader == null || f.Scale > Leader.Scale)
				{
					Leader = f;
				}
			}

			// For example, three members at the default 0.3 intensity give a density of 0.9.
			Density = _LivingEntityes.Count * DensityIntensity;
		}

		public void RemoveLivingEntity(LivingEntity f)
		{
			_LivingEntityes.Remove(f);

			if (f != null)
			{
				f.Group = null;
			}

			// An emptied group destroys its GameObject and returns early, so Density keeps its
			// last value.
			if (_LivingEntityes.Count == 0)
			{
				Destroy(gameObject);

				return;
			}

			if (f == Leader)
			{
				Leader = null;
				PermanentLeader = false;
			}

			Density = _LivingEntityes.Count * DensityIntensity;
		}

		public ReadOnlyCollection<LivingEntity> LivingEntityes
		{
			get { return _LivingEntityes.AsReadOnly(); }
		}

		public float Density
		{
			get; set;
		}

		void FixedUpdate()
		{
			Direction = Vector3.zero;
			Center = Vector3.zero;

			bool destroyNull = false;
			bool destroyDead = false;

			// A single member is not kept as a group.
			if (_LivingEntityes.Count == 1)
			{
				Destroy(gameObject);
			}

			for (int i = 0; i < _LivingEntityes.Count; i++)
			{
				var entity = _LivingEntityes[i];

				if (entity != null)
				{
					if (!PermanentLeader)
					{
						Direction += entity.Forward;
						Center += entity.Position;
					}

					if (_leader != null && !DontLeaveBehind && Vector3.Distance(entity.Position, _leader.Position) > (50))
					{
						RemoveLivingEntity(entity);
					}

					if (entity.Dead)
					{
						destroyDead = true;
					}
				}
				else
				{
					destroyNull = true;
				}
			}

			// Member averages and the leader get equal weight: a mean center of (0,0,0) and a
			// leader at (10,0,0) give (5,0,0). The final heading is scaled to length 0.3.
			if (Leader != null)
			{
				Direction /= _LivingEntityes.Count;
				Direction += Leader.Forward;
				Direction /= 2;

				Center /= _LivingEntityes.Count;
				Center += Leader.Position;
				Center /= 2;

				if (PermanentLeader)
				{
					Direction = Leader.Forward;
					Center = Leader.Position;
				}

				Direction = Direction.normalized * 0.3f;
			}

			// Tests one member per step for leadership, wrapping to zero past the end. That
			// wrapping step tests no one, and the player's own entity is never promoted here.
			if (SingleTestPTR > _LivingEntityes.Count - 1)
			{
				SingleTestPTR = 0;
			}
			else
			{
				if (!PermanentLeader)
				{
					var f = _LivingEntityes[SingleTestPTR];

					if (f != null)
					{
						if (Leader == null || f.Scale > Leader.Scale)
						{
							if (!f.IsMyPlayer)
							{

								Leader = f;
							}
						}
					}
				}

				SingleTestPTR++;
			}

			if (destroyNull)
			{
				RemoveLivingEntity(null);
			}

			if (destroyDead)
			{
				// Only the first dead member is removed per step.
				RemoveLivingEntity(_LivingEntityes.Find(entity => entity.Dead));
			}
		}

		public Vector3 Direction
		{
			get; private set;
		}

		public Vector3 Center
		{
			get; private set;
		}

		public bool PermanentLeader
		{
			get;
			set;
		}

		public bool DontLeaveBehind
		{
			get;
			set;
		}

		public bool Locked
		{
			get;
			set;
		}
	}
}
