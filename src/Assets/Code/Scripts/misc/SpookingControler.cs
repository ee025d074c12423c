/*
 * Does one of two jobs, depending on whether a tk2dTextMesh sits on the object. Without one, it
 * hides its first child as a template and adds or removes at most one clone per frame until the
 * count matches SpookAmount × Ratio. With one, it shows SpookAmount as a number or a warning
 * message.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Scripts.misc
{
    public class SpookingControler : MonoBehaviour
    {
        /// <summary>
        /// Shared by every instance; the setter clamps values to 0..3000.
        /// </summary>
        private static int _spookAmount = 10;

        public static int SpookAmount
        {
            get { return _spookAmount; }
            set { _spookAmount = Mathf.Clamp(value, 0, 3000); }
        }
        public float Ratio = 0.5f;

        GameObject _examplePrefab;
        tk2dTextMesh _text;

        List<GameObject> _spawnedSpookingObjects;

        void Start()
        {
            _text = GetComponent<tk2dTextMesh>();

            if(_text == null)
            {
                _examplePrefab = transform.GetChild(0).gameObject;
                _examplePrefab.SetActive(false);
                _spawnedSpookingObjects = new List<GameObject>();
            }
        }
        

        void Update()
        {
            if (_text == null)
            {
                // The cast truncates: SpookAmount 25 with Ratio 0.5 gives 12 clones.
                if (_spawnedSpookingObjects.Count < (int) (SpookAmount*Ratio))
                {
                    var obejct = Instantiate(_examplePrefab);
                    obejct.SetActive(true);
                    _spawnedSpookingObjects.Add(obejct);
                }
                else if (_spawnedSpookingObjects.Count > (int) (SpookAmount*Ratio))
                {
                    // Removes the oldest clone first.
                    Destroy(_spawnedSpookingObjects[0]);
                    _spawnedSpookingObjects.RemoveAt(0);
                }
            }
            else
            {
                // Later checks overwrite earlier ones, so 200 shows the last message; exactly 80
                // matches no branch and leaves the text as it was.
                if (SpookAmount < 80)
                    _text.text = SpookAmount + string.Empty;

                if (SpookAmount > 80)
                    _text.text = "Arachnophobia warning!";

                if (SpookAmount > 150)
                    _text.text = "Come on, it may crash...";


                if (SpookAmount > 180)
                    _text.text = "Truly, horryfing frame rate.";
            }
        }
    }
}
