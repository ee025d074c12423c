/*
 * Singleton marker that follows one ActiveThing. Assigning Thing shows the marker, labels it with
 * the object's name and scales it from the thing's Scale, while null hides it. Update turns it
 * toward the camera, spins the sprite and shows the player's distance.
 */
using Assets.Code;
using Assets.Code.GameLogic;
using Assets.Code.Generic;
using Assets.Code.Things;
using UnityEngine;

public class Target : MonoBehaviour
{
    public static Target Instance = null;
    private ActiveThing _thing;
    [SerializeField] private tk2dTextMesh distanceTextMesh;
    [SerializeField] private tk2dTextMesh nameTextMesh;
    [SerializeField] private Transform Sprite;
    [SerializeField] private Transform Arrow;
    public ActiveThing Thing
    {
        get { return _thing; }

        set
        {
            if (_thing != value)
            {
                _thing = value;
                if (value != null)
                {
                    nameTextMesh.text = value.name;
                    gameObject.SetActive(true);
                    // Food gets 1.1 times Scale and everything else 0.6, so Scale 2 gives a size
                    // of 1.2. Negative x mirrors the marker horizontally.
                    transform.localScale = new Vector3(-1f, 1f, 1f) * (_thing.Scale * (Thing is Food ? 1.1f :  0.6f));

                }
                else
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }

    private void Awake()
    {
        Instance = this;
    }

    void Update()
    {
        if(InGameCamera.Instance != null)
        transform.LookAt(InGameCamera.Instance.transform);

        if (Thing != null)
        {
            transform.position = Thing.transform.position;
            Sprite.transform.localEulerAngles += new Vector3(0, 0, 30) * Time.deltaTime;
            if (PlayerController.Instance != null)
            {
                // Truncates to two decimals: 12.3456 m becomes 1234 and then "12.34m".
                distanceTextMesh.text = ((int)(Vector3.Distance(PlayerController.Instance.CurrentLivingEntity.transform.position, Thing.transform.position) * 100f)) / 100f + "m";
            }
        }

    }

}
