/*
 * Binds a text input to one string setting. Start loads the stored value into the field, and
 * Update writes the field back every frame.
 */
using Assets.Code.Libaries.Generic;
using Assets.Code.UI;
using Assets.Code.GameLogic.UI.Server;
using UnityEngine;

namespace Assets.Code.GameLogic.UI.Server
{
    public class ServerStringUpdator : MonoBehaviour
    {
        public tk2dUITextInput Input;
        public ServerSettings.S String;

        // Use this for initialization
        void Start()
        {
            // When no settings singleton exists, the field keeps its own text and nothing is
            // written.
            if (ServerSettings.Exists)
            {
                Input.Text = ServerSettings.Instance[String];
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (ServerSettings.Exists)
            {
                ServerSettings.Instance[String] = Input.Text;
            }
        }
    }

}
