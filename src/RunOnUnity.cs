/*
 * Queues actions to run on Unity's main loop. RunFrame and RunFixed add to lists that Update and
 * LateUpdate, or FixedUpdate, run and then replace. RunDelayed and RunDelayedScaled start
 * coroutines that call an action after a delay. The queueing methods drop the action if no
 * instance exists, while the delayed methods create one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Code.Generic;
using UnityEngine;
using Object = System.Object;

public class RunOnUnity : Monosingleton<RunOnUnity>
{
	private List<Action> OnNextFrame = new List<Action>();
	private List<Action> OnNextFixedUpdate = new List<Action>();

	private void Update()
	{
		if (OnNextFrame.Count > 0)
		{
			// Count is read again on every pass, so actions queued by the running actions also run
			// before the list is replaced.
			for (int i = 0; i < OnNextFrame.Count; i++)
			{
				OnNextFrame[i]();
			}
			lock (OnNextFrame)
				OnNextFrame = new List<Action>();
		}
	}


	/// <summary>
	/// This runs the same list again, so actions queued after Update swapped in a new list still
	/// run this frame.
	/// </summary>
	private void LateUpdate()
	{
		if (OnNextFrame.Count > 0)
		{
			for (int i = 0; i < OnNextFrame.Count; i++)
			{
				if (OnNextFrame[i] != null)
				{
					OnNextFrame[i]();
				}
			}
			lock (OnNextFrame)
				OnNextFrame = new List<Action>();
		}
	}

	private void FixedUpdate()
	{
		if (OnNextFixedUpdate.Count > 0)
		{
			for (int i = 0; i < OnNextFixedUpdate.Count; i++)
			{
				OnNextFixedUpdate[i]();
			}
			lock (OnNextFixedUpdate)
				OnNextFixedUpdate = new List<Action>();
		}
	}


	public static void RunFrame(Action a)
	{
		if (_instance != null)
			lock(_instance.OnNextFrame)
				_instance.OnNextFrame.Add(a);
	}

	public static void RunFixed(Action a)
	{
		if (_instance != null)
			lock (_instance.OnNextFixedUpdate)
				_instance.OnNextFixedUpdate.Add(a);
	}

	public static Coroutine RunDelayed(float f, Action a)
	{
		if(_instance == null)
			Create();
		return _instance.StartCoroutine(_coroutineAction(a, f));
	}
	public static Coroutine RunDelayedScaled(float f, Action a)
	{
		if (_instance == null)
			Create();
		return _instance.StartCoroutine(_coroutineActionScaled(a, f));
	}

	/// <summary>
	/// WaitForSecondsRealtime ignores Time.timeScale. The scaled version uses WaitForSeconds, which
	/// follows timeScale and stalls while it is zero.
	/// </summary>
	static IEnumerator _coroutineAction(Action a, float delay)
	{
		yield return new WaitForSecondsRealtime(delay);
		a();
	}
	static IEnumerator _coroutineActionScaled(Action a, float delay)
	{
		yield return new WaitForSeconds(delay);
		a();
	}
}
