/*
 * Empty Start and Update, so the component has no behavior.
 */
using UnityEngine;

public class EarlyAccessNote : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
