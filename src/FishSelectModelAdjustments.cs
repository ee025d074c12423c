/*
 * Data-only component holding scale, rotation and position vectors; scale starts at zero.
 */
using UnityEngine;

public class FishSelectModelAdjustments : MonoBehaviour {

	public Vector3 scale = Vector3.zero;

	public Vector3 rotation = new Vector3();

	public Vector3 position = new Vector3();
}
