using UnityEngine;

namespace Assets.Code.GameLogic.UI
{
    public class UIBuff : MonoBehaviour
    {
        public Renderer IconRenderer;
        public tk2dTextMesh StackLabel;
        public tk2dSlicedSprite ProgressBar;

        public Texture2D Icon;
        public Color Color = Color.white;
        public int Stack;
        public float Progress;
        public float HeightOffset;
        public bool IsFadingOut;
        public Coroutine RemoveCoroutine;

        private Vector3 _position;
        private Vector2 _progressSize;

        void Awake()
        {
            _position = transform.localPosition;
            _progressSize = ProgressBar.dimensions;
        }

        void Update()
        {
            IconRenderer.material.mainTexture = Icon;
            IconRenderer.material.SetColor("_Color", Color);
            StackLabel.text = Stack > 1 ? Stack.ToString() : string.Empty;
            ProgressBar.dimensions = new Vector2(_progressSize.x * Mathf.Clamp01(Progress), _progressSize.y);
            Vector3 target = _position - Vector3.up * HeightOffset;
            transform.localPosition = Vector3.Lerp(transform.localPosition, target, Time.unscaledDeltaTime * 10);
        }
    }
}
