// Stands in for UnityEngine.TextAsset and UnityEngine.ScriptableObject: assets read from Resources JSON
// ({"asset": type, "fields": {...}}) or made by ScriptableObject.CreateInstance.
using System;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        [SerializeField] private string m_Text = string.Empty;

        public string text
        {
            get { return m_Text; }
        }

        public override string ToString()
        {
            return m_Text;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = string.Empty;
            return so;
        }
    }
}
