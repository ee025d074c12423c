/*
 * Binds the parent's text input to one integer port setting. Start copies the setting into the
 * field, and Update parses the field back into the setting every frame.
 */
using Assets.Code.Libaries.Generic;
using Assets.Code.UI;
using Assets.Code.GameLogic.UI.Server;
using UnityEngine;

namespace Assets.Code.GameLogic.UI.Server
{
    public class ServerPortUpdator : MonoBehaviour
    {

        public ServerSettings.I PORT;

        // Use this for initialization
        void Start()
        {
            transform.parent.GetComponent<tk2dUITextInput>().Text = string.Empty + ServerSettings.Instance[PORT];
        }

        // Update is called once per frame
        void Update()
        {
            string a = transform.parent.GetComponent<tk2dUITextInput>().Text;
            // An empty field is stored as port 0; for text that is not a number, int.Parse throws
            // and the setting keeps its old value.
            if (string.IsNullOrEmpty(a))
            {
                a = "0";
            }
            ServerSettings.Instance[PORT] = int.Parse(a);
        }
    }

}
