/*
 * An empty component marked to run in edit mode; it adds no behaviour.
 */
using UnityEngine;
using Assets.Code;
using Assets.Code.GameLogic.Audio;
using Assets.Code.Generic;

[ExecuteInEditMode]
public class PlantFixScript : MonoBehaviour
{
}
