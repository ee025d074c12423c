using UnityEngine;

namespace Code.Game.Code.Royale
{
    public class RandomDisableGameobject : MonoBehaviour
    {
        public GameObject[] Objects = new GameObject[0];

        void Start()
        {
            if (Objects.Length == 0)
            {
                return;
            }
            int keep = Random.Range(0, Objects.Length);
            for (int i = 0; i < Objects.Length; i++)
            {
                Objects[i].SetActive(i == keep);
            }
        }

        public void DeactivateAll()
        {
            foreach (GameObject o in Objects)
            {
                o.SetActive(false);
            }
        }
    }
}
