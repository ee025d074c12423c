/*
 * Shows the highest candy count stored in PlayerPrefs and saves a new value each time the current
 * amount exceeds it.
 */
using UnityEngine;

public class HalloweenTopScore : MonoBehaviour
{
    int highest;

	void Start ()
	{
        // GetInt returns 0 when the key is absent.
        highest = PlayerPrefs.GetInt("HalloweenHighestScore");
        GetComponent<tk2dTextMesh>().text = string.Empty + highest;
	}
	
	void Update ()
	{
	    if (PlayerCurrency.CandyAmount > highest)
	    {
	        highest = (int)PlayerCurrency.CandyAmount;

	        PlayerPrefs.SetInt("HalloweenHighestScore", highest);
            PlayerPrefs.Save();

            GetComponent<tk2dTextMesh>().text = string.Empty + highest;
	    }
	}
}
