/*
 * Fades its sprite from the current colour to transparent white over 0.75, then destroys its own
 * object.
 */
using UnityEngine;

[RequireComponent(typeof(tk2dSlicedSprite))]
public class BonusScreenEffect : MonoBehaviour
{
	public tk2dSlicedSprite sprite;

	void Start()
	{
		sprite = GetComponent<tk2dSlicedSprite>();
		StartCoroutine(Ease._Colors(sprite.color, new Color(1, 1, 1, 0), 0.75f, EaseType.InOut, (Color c) => { sprite.color = c; }, () => { Destroy(gameObject); }));
	}
}
