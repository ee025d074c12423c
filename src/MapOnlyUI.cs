/*
 * Keeps its first child active only while the active scene is named Map, creating that child in
 * the editor when it is missing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[ExecuteInEditMode]
public class MapOnlyUI : MonoBehaviour
{
    public string Map = "River map";
    
    void Update()
    {
        if (!Application.isPlaying)
        {
            if (transform.childCount == 0)
            {
                GameObject root = new GameObject("Root");
                root.transform.parent = transform;
                root.transform.localScale = Vector3.one;
                root.transform.localPosition = Vector3.zero;
                root.transform.localRotation = Quaternion.identity;
            }
        }
        else
        {
            // This is checked every frame, so the child follows scene changes.
            transform.GetChild(0).gameObject.SetActive(SceneManager.GetActiveScene().name == Map);
        }
    }

    void OnValidate()
    {
        // With the default Map, this names the object "[River map] only".
        name = "[" + Map + "] only";
    }
}
