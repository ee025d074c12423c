using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking.Match;

namespace Assets.Code.GameLogic.UI.Dialogues.ServerSelect
{
    public class ServerList : MonoBehaviour
    {
        public ServerSelectItem Example;
        public tk2dTextMesh StatusLabel;
        public float ItemHeight = 1f;
        public Color NormalColor = Color.white;
        public Color SelectedColor = Color.yellow;

        private readonly List<ServerSelectItem> _items = new List<ServerSelectItem>();
        private ServerSelectItem _selected;

        public ServerSelectItem Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                foreach (ServerSelectItem item in _items)
                {
                    item.Background.color = item == value ? SelectedColor : NormalColor;
                }
            }
        }

        void Start()
        {
            Example.gameObject.SetActive(false);
            Refresh();
        }

        private void Refresh()
        {
            if (CustomNetworkManager.Instance == null)
            {
                StatusLabel.text = "The network is not available.";
                return;
            }
            StatusLabel.text = "Searching for servers...";
            CustomNetworkManager.Instance.MatchMaker.ListMatches(0, 50, string.Empty, false, 0, 0, OnMatchList);
        }

        private void OnMatchList(bool success, string extendedInfo, List<MatchInfoSnapshot> matches)
        {
            foreach (ServerSelectItem item in _items)
            {
                Destroy(item.gameObject);
            }
            _items.Clear();
            Selected = null;
            if (!success)
            {
                StatusLabel.text = "Could not list the servers: " + extendedInfo;
                return;
            }
            StatusLabel.text = matches.Count == 0 ? "No servers found." : string.Empty;

            foreach (MatchInfoSnapshot match in matches)
            {
                // The host names its match "name#map#mode#"; the matchmaker keeps the password and checks it on joining.
                string[] parts = match.name.Split('#');
                ServerSelectItem item = ((GameObject)Instantiate(Example.gameObject)).GetComponent<ServerSelectItem>();
                item.transform.parent = Example.transform.parent;
                item.transform.localPosition = Example.transform.localPosition - Vector3.up * ItemHeight * _items.Count;
                item.List = this;
                item.MatchInfo = match;
                item.NAME.text = parts[0];
                item.MAP.text = parts.Length > 1 ? parts[1] : "-";
                item.PLAYERS.text = match.currentSize + "/" + match.maxSize;
                item.PING.text = "-";
                item.PasswordSprite.gameObject.SetActive(match.isPrivate);
                item.gameObject.SetActive(true);
                _items.Add(item);
            }
            Selected = null;
        }

        private void Join()
        {
            if (Selected == null)
            {
                return;
            }
            if (!Selected.MatchInfo.isPrivate)
            {
                JoinSelected(string.Empty);
            }
            else
            {
                InputDialogue.Popup("Password:", JoinSelected);
            }
        }

        private void JoinSelected(string password)
        {
            if (Selected == null)
            {
                return;
            }
            CustomNetworkManager manager = CustomNetworkManager.Instance;
            manager.Map = Selected.MAP.text;
            Dialogue wait = Dialogue.ShowWait("Joining " + Selected.NAME.text + "...");
            manager.MatchMaker.JoinMatch(Selected.MatchInfo.networkId, password, string.Empty, string.Empty, 0, 0, (success, extendedInfo, matchInfo) =>
            {
                if (!success)
                {
                    Destroy(wait.gameObject);
                    Dialogue.ShowOk(extendedInfo);
                }
                manager.OnMatchJoined(success, extendedInfo, matchInfo);
            });
        }
    }
}
