using UnityEngine;

public class CikCikDomcek : MonoBehaviour 
{
    void OnTriggerEnter(Collider other)
    {
        if (other.attachedRigidbody != null)
        {
            Zombie zombie = other.attachedRigidbody.GetComponent<Zombie>();

            if (zombie != null)
            {
                zombie.CikCikDomcek = true;
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.attachedRigidbody != null)
        {
            Zombie zombie = other.attachedRigidbody.GetComponent<Zombie>();

            if (zombie != null)
            {
                zombie.CikCikDomcek = false;
            }
        }
    }
}
