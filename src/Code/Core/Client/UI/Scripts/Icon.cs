using UnityEngine;

namespace Code.Core.Client.UI.Scripts
{
    public class Icon : MonoBehaviour
    {
        private Texture2D _texture;

        public Texture2D Texture
        {
            get { return _texture; }
            set
            {
                _texture = value;
                Renderer r = GetComponent<Renderer>();
                if (r != null)
                {
                    r.material.mainTexture = value;
                }
            }
        }
    }
}
