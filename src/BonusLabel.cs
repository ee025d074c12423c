/*
 * A floating text label that, once started, glides to Target while shrinking to nothing, then
 * destroys itself. The two motions share one duration of 0.75 plus Time.
 */
using UnityEngine;

public class BonusLabel : MonoBehaviour
{
	public tk2dTextMesh Mesh;

	private string _text;
	private float _size;
	private Color _color;

	void Start()
	{
		StartCoroutine(Ease._Vector3(transform.position, Target, 0.75f + Time, EaseType.InOut, (Vector3 vector3) => { transform.position = vector3; }, null));
		// Only the shrink destroys the object on completion; both eases run for the same time, so
		// the move is finished too.
		StartCoroutine(Ease._Vector3(transform.localScale, Vector3.zero, 0.75f + Time, EaseType.InOut, (Vector3 vector3) => { transform.localScale = vector3; }, () => { Destroy(gameObject); }));
	}

	public Color Color
	{
		get
		{
			return _color;
		}
		set
		{
			_color = value;
			Mesh.color = value;
		}
	}

	public string Text
	{
		get
		{
			return _text;
		}
		set
		{
			_text = value;
			Mesh.text = value;
		}
	}

	public float Scale
	{
		set
		{
			// Multiplies the existing mesh scale, so setting it twice compounds.
			Mesh.scale *= value;
		}
	}

	public float Time { get; set; }
	/// <summary>
	/// Defaults to the origin when no caller sets it.
	/// </summary>
	public Vector3 Target { get; set; }
}
