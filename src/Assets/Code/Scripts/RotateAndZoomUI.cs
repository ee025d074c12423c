using UnityEngine;

namespace Assets.Code.Scripts
{
    public class RotateAndZoomUI : MonoBehaviour
    {
        public float RotateSpeed = 0.5f;
        public float ZoomSpeed = 0.1f;
        public float MinZoom = 0.5f;
        public float MaxZoom = 2f;

        private Quaternion _rotation;
        private Vector3 _scale;
        private Vector3 _lastMouse;
        private float _zoom = 1;

        void Awake()
        {
            _rotation = transform.localRotation;
            _scale = transform.localScale;
        }

        void Update()
        {
            Vector3 mouse = Input.mousePosition;
            if (Input.GetMouseButton(0))
            {
                transform.localEulerAngles += new Vector3(0, -(mouse.x - _lastMouse.x) * RotateSpeed, 0);
            }
            _lastMouse = mouse;

            float scroll = Input.mouseScrollDelta.y;
            if (scroll != 0)
            {
                _zoom = Mathf.Clamp(_zoom + scroll * ZoomSpeed, MinZoom, MaxZoom);
                transform.localScale = _scale * _zoom;
            }
        }

        public void Reset()
        {
            _zoom = 1;
            transform.localRotation = _rotation;
            transform.localScale = _scale;
        }
    }
}
