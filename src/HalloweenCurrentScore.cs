/*
 * Shows PlayerCurrency.CandyAmount, truncated to an int, in the text mesh, rewriting the text only
 * when the value changes.
 */
using Assets.Code;
using UnityEngine;

public class HalloweenCurrentScore : MonoBehaviour
{
    int current;

    void Update ()
    {
        if (PlayerCurrency.CandyAmount != current)
        {
            current = (int)PlayerCurrency.CandyAmount;
            GetComponent<tk2dTextMesh>().text = string.Empty + current;
        }
	}
}
