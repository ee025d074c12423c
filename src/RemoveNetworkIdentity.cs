/*
 * In the editor outside play mode, removes this object's NetworkIdentity and then this component;
 * in play mode it does nothing.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RemoveNetworkIdentity : MonoBehaviour 
{
    void Start()
    {
        if(!Application.isPlaying)
        {
            DestroyImmediate(this.GetComponent<UnityEngine.Networking.NetworkIdentity>());
            DestroyImmediate(this);
        }
    }
}
