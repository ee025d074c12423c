using UnityEngine;

namespace Assets.Code.GameLogic.Things.Referencing
{
    public class ResourceReference : MonoBehaviour
    {
        public GameObject Prefab;


        public string path = "none"; //bad design, I still don't like it!
    }
}
