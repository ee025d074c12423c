using UnityEngine;

public class AutoSerializedAsset<T> : ScriptableObject where T : AutoSerializedAsset<T>
{
    private static T _asset;

    public static T Asset
    {
        get
        {
            if (_asset == null)
            {
                _asset = Resources.Load<T>(typeof(T).Name);
                if (_asset == null)
                {
                    Debug.LogWarning("No " + typeof(T).Name + " asset in Resources, using the defaults");
                    _asset = CreateInstance<T>();
                }
            }
            return _asset;
        }
    }

    public static T Instance
    {
        get { return Asset; }
    }
}
