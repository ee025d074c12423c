/*
 * Tangfish animation on top of Mongo: Start confines the swim clips to the side fins, and
 * UpdateSwimAnim chooses a turn or forward clip from where TargetRotation points and bends the
 * body blend shape by a spring-smoothed turn value.
 */
using UnityEngine;
using UnityEngine.Networking;
using DigitalSalmon;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
	public class Tangfish : Mongo
	{
		[SerializeField]
		private SkinnedMeshRenderer _renderer;

		[SerializeField]
		private Transform[] _sideFins;

		public static HarmonicMotion.DampenedSpringMotionParams Params = DigitalSalmon.HarmonicMotion.CalcDampedSpringMotionParams(0.7f, 30.000f);

		protected override void Start()
		{
			base.Start();
			
			this.Animation["SwimForward"].layer = 2;
			this.Animation["SwimRight"]  .layer = 2;
			this.Animation["SwimLeft"]   .layer = 2;

			for(int i = 0; i < _sideFins.Length; i++)
			{
				this.Animation["SwimForward"].AddMixingTransform(_sideFins[i]);
				this.Animation["SwimRight"]  .AddMixingTransform(_sideFins[i]);
				this.Animation["SwimLeft"]   .AddMixingTransform(_sideFins[i]);
			}
			
		}

		private float turnDelta;
		private float turnVelocity;

		protected override void UpdateSwimAnim()
		{
			Animation.Blend("Idle"      , 1.00f);

			Vector3 dir = this.TargetRotation * Vector3.forward;
			var dot = Vector3.Dot(dir, this.transform.right);
				
			// SwimForward plays only while IsSwimming; otherwise its weight is blended to 0 so the
			// fins rest.
			if (dot > 0.05)
				Animation.CrossFade("SwimRight");
			else if (dot < -0.05)
				Animation.CrossFade("SwimLeft");
			else if (this.IsSwimming)
				Animation.CrossFade("SwimForward");
			else
				Animation.Blend("SwimForward", 0);
					

			// A full turn (turnDelta 1) drives the weight to 0; no turn gives 100.
			_renderer.SetBlendShapeWeight(0, 100 - this.turnDelta*100);
			// Target is 1 at Magnitude 2 or less, else |dot|×15 clamped to 0–1; turnVelocity
			// carries the spring state between frames.
			HarmonicMotion.Calculate(ref this.turnDelta ,ref this.turnVelocity, (Magnitude > 2)? Mathf.Clamp01(Mathf.Abs(dot * 15)):1,Params);
		}

		// ======================================================================== //

        private void UNetVersion()
        {
        }

        /// <summary>
        /// Returns the base result, since no fields of its own are written.
        /// </summary>
        public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll)
        {
            bool wroteSyncVar = false;
            bool baseWritten = base.OnSerialize(writer, forceAll);
            return wroteSyncVar || baseWritten;
        }

        public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
	}
}
