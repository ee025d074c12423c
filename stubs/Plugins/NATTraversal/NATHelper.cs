// Stand-in for the NAT Traversal plugin's NATTraversal.NATHelper: the facilitator is this machine's own and is
// reached at once; there is no NAT device between the peers, which all run on this machine.
using System.Collections;
using UnityEngine;

namespace NATTraversal
{
    public class NATHelper : MonoBehaviour
    {
        static ulong s_NextGuid = 1;
        public bool isConnectedToFacilitator;
        ulong guid;

        public void findNatDevice(object state)
        {
            Debug.Log("NATHelper: no NAT device between peers on this machine");
        }

        public IEnumerator connectToNATFacilitator()
        {
            if (!isConnectedToFacilitator)
            {
                guid = s_NextGuid++;
                isConnectedToFacilitator = true;
            }
            var manager = UnityEngine.Networking.NetworkManager.singleton as NetworkManager;
            if (manager != null)
            {
                manager.OnDoneConnectingToFacilitator(guid);
            }
            yield break;
        }
    }
}
