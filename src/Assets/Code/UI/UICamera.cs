using Assets.Code.Generic;

namespace Assets.Code.UI
{
    public class UICamera : Monosingleton<UICamera>
    {
        public UnityEngine.Camera Camera
        {
            get { return GetComponent<UnityEngine.Camera>(); }
        }
    }
}
