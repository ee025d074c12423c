/*
 * An empty MonoBehaviour component with no behaviour of its own.
 */
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Group
{
	public class Formation : MonoBehaviour
	{
	}
}
