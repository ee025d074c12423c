/*
 * Holds a text mesh meant for a profile name; Start does nothing with it.
 */
using Assets.Code.Generic;
using Assets.Code.Libaries;
using UnityEngine;
using Assets.Code.Networking;
using Assets.Code.Networking.NetworkMessages;

namespace Assets.Code.GameLogic.UI
{
    public class Profile : MonoBehaviour {

        public tk2dTextMesh Name;

        void Start () {

        }
	}
}
