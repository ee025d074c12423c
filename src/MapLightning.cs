/*
 * Empty Start and Update, so the component adds no behaviour.
 */
using UnityEngine;

public class MapLightning : MonoBehaviour
{
	void Start ()
	{
	
	}
	
	void Update ()
	{
	}
}
