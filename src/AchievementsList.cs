/*
 * Builds one animated row per achievement each time the list is enabled, cloning the first child
 * as a template and clearing earlier clones. Rows are laid out left to right, and each row's
 * locked or unlocked animation starts a little later than the one before it, so the rows reveal in
 * a staggered wave.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.GameLogic.UI;

public class AchievementsList : MonoBehaviour
{
	public List<SteamStatsAndAchievements.Achievement> DisplayedAchievements;

	void OnEnable()
	{
		// The template stays active while it is cloned so every clone starts active; it is hidden
		// again after the loop.
		var templateRow = transform.GetChild(0).gameObject;
		templateRow.SetActive(true);

		// Destroy takes effect at the end of the frame, so childCount does not shrink while this
		// loop runs.
		for (var i = 1; i < transform.childCount; ++i)
		{
			Destroy(transform.GetChild(i).gameObject);
		}
		var xpos = 0f;
		foreach (var achievement in DisplayedAchievements)
		{
			var newRow = Instantiate(templateRow);
			newRow.transform.parent = templateRow.transform.parent;
			newRow.transform.localPosition = Vector3.right * xpos;
			var anim = newRow.GetComponent<Animation>();
			var icon = newRow.transform.GetChild(0).GetComponent<tk2dSlicedSprite>();
			var indicator = newRow.transform.GetChild(1).GetComponent<tk2dSlicedSprite>();
			var info = newRow.transform.GetChild(1).GetComponent<Questionmark>();
			info.title = SteamStatsAndAchievements.GetName(achievement);
			info.text = SteamStatsAndAchievements.GetHowTo(achievement);
			var icoinSprite = newRow.transform.GetChild(2).GetComponent<tk2dSprite>();
			icoinSprite.SetSprite(SteamStatsAndAchievements.GetIcon(achievement));
			var lockSprite = newRow.transform.GetChild(3).GetComponent<tk2dSprite>();
			// The delay grows by 4.5 / 30 = 0.15 per row, so the third row (xpos 9) starts 0.3
			// later than the first.
			RunOnUnity.RunDelayed(xpos / 30f, () =>
			{
				anim.Play(SteamStatsAndAchievements.IsAchieved(achievement) ? "Unlocked" : "Locked");
				var animState = anim["Unlocked"];
				// Dividing by timeScale offsets Unity's time scaling of animations; at timeScale
				// 0.5 the speed becomes 1.6 to 2.4.
				var rand = UnityEngine.Random.Range(0.8f, 1.2f) / UnityEngine.Time.timeScale;
				anim["Locked"].speed = rand;
				animState.speed = rand;
			});

			xpos += 4.5f;
		}
		templateRow.SetActive(false);
	}
}
