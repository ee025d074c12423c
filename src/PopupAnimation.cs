/*
 * Plays the digest or level-up animation after a delay. The public methods schedule the work
 * through RunOnUnity.RunDelayedScaled. The private overloads then instantiate the matching
 * animation prefab.
 */
using UnityEngine;

public class PopupAnimation : MonoBehaviour
{
	public static void ShowDigest(float delay)
	{
		RunOnUnity.RunDelayedScaled (delay, delegate
		{
			ShowDigest ();
		});
	}

	public static void ShowLevelUp(float delay)
	{
		RunOnUnity.RunDelayedScaled (delay, delegate
		{
			ShowLevelUp ();
		});
	}

	private static void ShowDigest()
	{
		Instantiate (Resources.Load ("UI/Animations/DigestToExpAnim"));
	}

	private static void ShowLevelUp()
	{
		Instantiate (Resources.Load ("UI/Animations/LevelUpAnim"));
	}
}
