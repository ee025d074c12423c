/*
 * A speech-bubble label that shows text cut to at most 29 characters plus an ellipsis. It
 * stretches its sliced background sprite to fit that text. It drifts upward, keeps facing the main
 * camera and destroys itself once TimeLeft runs out. With ExecuteInEditMode it also runs outside
 * Play mode.
 */
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Actions
{
    [ExecuteInEditMode]
    public class Bubble : MonoBehaviour
    {
        [SerializeField]
        tk2dTextMesh text;
        [SerializeField]
        tk2dSlicedSprite SlicedSprite;
        public string Text
        {
            get
            {
                return text.text;
            }
            set
            {                
                string _text = value;
                // Text of 29 or more characters is cut to its first 29 characters, and "..." is
                // added, giving 32 characters.
                if (_text.Length >= 29)
                    _text = _text.Substring(0, 29) + "...";
                text.text = _text;
                // Lerp clamps its factor to 0..1, so 3 characters gives width 1, 10 or more gives
                // 4, and 6 gives about 2.29.
                float widthScale = Mathf.Lerp(1, 4, (_text.Length-3) / 7f);
                // The integer division steps the height in tens of characters: 25 characters gives
                // 2/3 and a height of about 1.67, while 30 or more gives 2.
                float heightScale = Mathf.Lerp(1, 2, (_text.Length / 10) / 3f);
                SlicedSprite.scale = new Vector3(widthScale, heightScale);
            }
        }
        public float TimeLeft = 5;
        public Vector3 velocity;
        void LateUpdate()
        {
            // Lifetime uses unscaled time, so it counts down even at a time scale of zero, while
            // the movement below uses scaled time and freezes.
            TimeLeft -= Time.unscaledDeltaTime;
            if (TimeLeft <= 0) GameObject.Destroy(gameObject);
            UpdateTransform();
        }
        void UpdateTransform()
        {
            if (Camera.main != null)
            {
                transform.localPosition += velocity * Time.deltaTime * .3f;
                velocity = Vector3.Lerp(velocity, Vector3.up, Time.deltaTime * 3);
                transform.LookAt(Camera.main.transform, Vector3.up);
                // The target scale stays between 0.25 and 0.5 and reaches 0.5 once the camera is
                // at least 0.5 units away.
                transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one * Mathf.Clamp(0.5f + Vector3.Distance(transform.position, Camera.main.transform.position), .5f, 1) * .5f, Time.deltaTime * 4);
            }
        }
    }
}
