/*
 * An empty component: Start does nothing, so attaching it has no effect.
 */
using Assets.Code.Networking;
using UnityEngine;

namespace Assets.Code.GameLogic.UI.Server
{
    public class MyPrivateIpAdress : MonoBehaviour
    {

        // Use this for initialization
        void Start()
        {
        }

    }
}
