using Assets.Code;
using UnityEngine.Networking;

public class PlayerInstance
{
    public string Name = "-";
    public NetworkConnection Connection;
    public LivingEntity LivingEntity;
}
