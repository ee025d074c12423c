/*
 * A sinking, poisonous coin. It keeps a live count in amount and subscribes to DestroyAllCoins in
 * Awake, so invoking that action destroys every coin that is still enabled.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using Assets.Code;

public class PirateCoin : ActiveThing {
	public static int amount = 0;
	public override bool IsPoisonous {
		get { return true; }
	}

	public static Action DestroyAllCoins;

	protected override void Awake()
	{
		base.Awake();
		amount++;
		PirateCoin.DestroyAllCoins += new Action(delegate
		{
			// Unity's overloaded equality reports destroyed coins as null, so their stale handlers
			// do nothing.
			bool isNull = this == null;
			if (!isNull && enabled)
			{
				Destroy(gameObject);
			}
		});
	}

	protected override void Start() {
		base.Start();
		rigidbody.mass = 0.1f;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		amount--;
	}
	protected override void FixedUpdate() {
		base.FixedUpdate();
		// Adds one unit per second squared of extra downward acceleration.
		rigidbody.AddForce(Vector3.down, ForceMode.Acceleration);
	}

    public override float Scale {
		get {
			return _scale;
		}
		set {
			_scale = Mathf.Clamp(value, 0.1f, 50f);
			if (rigidbody == null) {
				// The setter can run while the rigidbody field is still unset, so it is fetched
				// here.
				rigidbody = GetComponent<Rigidbody>();
			}
			rigidbody.mass = 0.001f;
			transform.localScale = new Vector3(_scale, _scale, _scale);
		}
	}
}
