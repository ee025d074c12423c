/*
 * A spectator camera that either flies freely or follows one living entity. In free mode, mouse
 * look and movement keys change targetRotation and targetPosition, which the transform eases
 * toward. When following, damped springs smooth a look point slightly ahead of the entity, the
 * camera position, the focal distance and the FOV, which also drive depth of field. A followed
 * entity's death schedules a random new pick three seconds later. The component destroys itself
 * once SpectateButton reports spectating has ended.
 */
using Assets.Code.Generic;
using Assets.Code.GameLogic;
using Assets.Code.GameLogic.UI;
using Assets.Code.Things.SpecialFishes;
using UnityEngine;
using static DigitalSalmon.HarmonicMotion;
using Assets.Code.Maps;
using Assets.Code.UI;
using Assets.Code.UI.Settings;
using Camera = UnityEngine.Camera;
using Input = UnityEngine.Input;
using Random = UnityEngine.Random;

public class SpectateController : MonoBehaviour
{
    Vector3 targetPosition;
    Quaternion targetRotation = Quaternion.identity;
    float FOV;
    float speed = 5;
    public bool SmoothPosition = true;

    private Assets.Code.LivingEntity _spectatingEntity;

    /// <summary>
    /// Swapping targets moves the death handler from the old entity to the new one. It also resets
    /// the follow spring to the new position so the view doesn't sweep over from the old target.
    /// </summary>
    public Assets.Code.LivingEntity SpectatingEntity
    {
        get { return _spectatingEntity; }
        set
        {
            if (_spectatingEntity != value)
            {
                if(_spectatingEntity != null)
                    _spectatingEntity.OnDeath -= DelayedReset;
                _spectatingEntity = value;
                if (_spectatingEntity != null)
                {
                    _spectatingEntity.OnDeath += DelayedReset;
                    _followingPosition = _spectatingEntity.transform.position;
                    _followingVelocity = Vector3.zero;
                }
            }
                
        }
    }



    private Vector3 _followingPosition;
    private Vector3 _followingVelocity;

    private Vector3 _myVelocity;

    private float _focalDistance;
    private float _focalVelocity;
    float _fov, _fovVelocity;

    static SpectateController _instance;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// When no instance exists yet, one is added to the InGameCamera object; Awake also registers
    /// any instance created another way.
    /// </summary>
    public static SpectateController Instance
    {
        get
        {
            if (_instance == null)
                _instance = Monosingleton<InGameCamera>.Instance.gameObject.AddComponent<SpectateController>();
            return _instance;
        }
        set {  _instance = value; }
    }


    void Start()
    {
        targetRotation = transform.rotation;
        targetPosition = transform.position;
        // Clearing the focal transform makes depth of field use the focalLength this controller
        // sets.
        GetComponent<UnityStandardAssets.ImageEffects.DepthOfField>().focalTransform = null;
        FOV = 60;

        _lookMotionParams = CalcDampedSpringMotionParams(0.2f, 20);
        _moveMotionParams = CalcDampedSpringMotionParams(0.75f, 3);
    }

    void OnEnable()
    {
        // The MySpectator object is shown and hidden together with this component.
        if(MySpectator.Instance)
            MySpectator.Instance.gameObject.SetActive(true);
    }

    void OnDisable()
    {
        if (MySpectator.Instance)
            MySpectator.Instance.gameObject.SetActive(false);
    }

    private DampenedSpringMotionParams _lookMotionParams;
    private DampenedSpringMotionParams _moveMotionParams;

    private Vector3 _idealCameraPos;

    void Update()
    {
        // Nothing, including self-removal, happens while PlaytimeMenu.STATE is false.
        if (!PlaytimeMenu.STATE)
            return;
        var cam = GetComponent<Camera>();

        // Right click stops following and resets aperture; left click picks a random visible
        // entity.
        if (Input.GetMouseButtonDown(1))
        {
            SpectatingEntity = null;
            cam.GetComponent<UnityStandardAssets.ImageEffects.DepthOfField>().aperture = 5;
        }
        if (Input.GetMouseButtonDown(0))
        {
            FindNewSpecatingEntity();
        }

        RaycastHit hit;
        var addRotation = Quaternion.identity;
        // Mouse look applies only in free mode; when following, the look-at below overrides
        // rotation.
        if(SpectatingEntity == null)
            addRotation = Quaternion.Euler(new Vector3(-Input.GetAxis("Mouse Y"), Input.GetAxis("Mouse X")));
        var current = transform.rotation;
        targetRotation *= addRotation;
        var tEuler = targetRotation.eulerAngles;
        tEuler.z = 0;
        if (SpectatingEntity != null && SpectatingEntity.rigidbody!=null)
        {
            // The look point leads the entity by 0.2 seconds of its velocity, so 10 units/s puts
            // it 2 units ahead.
            Calculate(ref _followingPosition, ref _followingVelocity,
                SpectatingEntity.transform.position + SpectatingEntity.rigidbody.velocity * 0.2f, _lookMotionParams);
            var diff = (_followingPosition - transform.position);
            // Holding R freezes the look direction and holding E freezes the ideal camera spot.
            if (!Input.GetKey(KeyCode.R))
            {
                targetRotation = Quaternion.LookRotation(_followingPosition - transform.position,
                    Vector3.MoveTowards(transform.up, Vector3.up, Time.deltaTime * 30));
            }

            if (!Input.GetKey(KeyCode.E))
            {
                // Sits behind the look point along the camera's current line of sight. With
                // _extraZoom 1 and Scale 1, that is 4 units away.
                _idealCameraPos = _followingPosition - diff.normalized*(2 + _extraZoom*SpectatingEntity.Scale*2);
            }

            // The scroll wheel changes this follow distance and also the FOV further down.
            _extraZoom += Input.mouseScrollDelta.y/2;

            Calculate(ref targetPosition, ref _myVelocity,_idealCameraPos, _moveMotionParams);
            Calculate(ref _focalDistance, ref _focalVelocity,diff.magnitude,_lookMotionParams);
            // FOV target is 70 minus 3 per unit of distance, clamped to 50..90, so 5 units gives
            // 55.
            Calculate(ref _fov, ref _fovVelocity, Mathf.Clamp(70 - diff.magnitude*3, 50, 90), _moveMotionParams);
            FOV = _fov;

            // At Scale 1 the aperture is 15/2 = 7.5, plus the map's extra aperture.
            cam.GetComponent<UnityStandardAssets.ImageEffects.DepthOfField>().aperture = 15/Mathf.Clamp(SpectatingEntity.Scale*2,1,5) + Map.Instance.AdditionalAperture;
            cam.GetComponent<UnityStandardAssets.ImageEffects.DepthOfField>().focalLength = _focalDistance;

            if (Input.GetKeyDown(KeyCode.Q))
            {
                ResetCameraPosition(diff);
            }

            // If vision-blocking geometry lies within 80% of the way to the target, the camera is
            // repositioned. This happens at most once every 5 unscaled seconds.
            if (Time.unscaledTime - _lastTimeReset > 5 &&  Physics.Raycast(transform.position, diff, out hit,
                diff.magnitude*0.8f,(int) AutoSerializedAsset<Assets.Code.GameLogic.GameConfig>.Asset.BlockVisionLayerMask))
            {
                ResetCameraPosition(diff);
            }
        }

        // Roll eases back toward zero. Unscaled time keeps the camera responsive when timeScale is
        // lowered.
        targetRotation = Quaternion.Lerp(targetRotation, Quaternion.Euler(tEuler), Time.unscaledDeltaTime*1f);
        transform.rotation = Quaternion.Lerp(current, targetRotation, Time.unscaledDeltaTime * 3);


        // Forward and backward use the configured controls, while A and D are fixed keys. Sprint
        // triples speed for all but backward.
        if (Input.GetKey(Controls.Instance.Get(Controls.Setting.Forward)))
            targetPosition += transform.forward*Time.unscaledDeltaTime*(Input.GetKey(Controls.Instance.Get(Controls.Setting.Sprint)) ? 3 : 1)*speed;
        if (Input.GetKey(KeyCode.A))
            targetPosition += transform.right * Time.unscaledDeltaTime * (Input.GetKey(Controls.Instance.Get(Controls.Setting.Sprint)) ? 3 : 1) * -speed;
        if (Input.GetKey(KeyCode.D))
            targetPosition += transform.right * Time.unscaledDeltaTime * (Input.GetKey(Controls.Instance.Get(Controls.Setting.Sprint)) ? 3 : 1) * speed;
        if (Input.GetKey(Controls.Instance.Get(Controls.Setting.Backward)))
            targetPosition += transform.forward*-1*Time.unscaledDeltaTime*speed;


        if (Input.GetKey(KeyCode.F1))
        {
            if (Input.GetKeyDown(KeyCode.Plus) || Input.GetKeyDown(KeyCode.KeypadPlus))
            {
                // F1 with plus lowers timeScale by 0.15 (slower), minus raises it, always within
                // 0.05..1.
                Time.timeScale = Mathf.Clamp(Time.timeScale - 0.15f, 0.05f, 1);
            }
        }
        if (Input.GetKey(KeyCode.F1))
        {
            if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus))
            {
                Time.timeScale = Mathf.Clamp(Time.timeScale + 0.15f, 0.05f, 1);
            }
        }

        if (Input.GetKey(KeyCode.F2))
        {
            if (Input.GetKeyDown(KeyCode.Plus) || Input.GetKeyDown(KeyCode.KeypadPlus))
            {
                // F2 adjusts focal length and F3 adjusts aperture in 0.5 steps, with no clamp.
                cam.GetComponent<UnityStandardAssets.ImageEffects.DepthOfField>().focalLength += 0.5f;
            }
        }
        if (Input.GetKey(KeyCode.F2))
        {
            if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus))
            {
                cam.GetComponent<UnityStandardAssets.ImageEffects.DepthOfField>().focalLength -= 0.5f;
            }
        }

        if (Input.GetKey(KeyCode.F3))
        {
            if (Input.GetKeyDown(KeyCode.Plus) || Input.GetKeyDown(KeyCode.KeypadPlus))
            {
                cam.GetComponent<UnityStandardAssets.ImageEffects.DepthOfField>().aperture += 0.5f;
            }
        }
        if (Input.GetKey(KeyCode.F3))
        {
            if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus))
            {
                cam.GetComponent<UnityStandardAssets.ImageEffects.DepthOfField>().aperture -= 0.5f;
            }
        }

        FOV += Input.mouseScrollDelta.y;
        FOV = Mathf.Clamp(FOV, 25, 125);
        cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, FOV, Time.unscaledDeltaTime * 3);
        // A move target behind a layer 8 surface is pulled back to 0.3 units in front of it.
        if (Physics.Raycast(transform.position, targetPosition - transform.position, out hit, (targetPosition - transform.position).magnitude, 1 << 8))
            targetPosition = hit.point + hit.normal * 0.3f;
        // When following, the spring already smooths targetPosition, so it is applied directly.
        // Free mode eases toward it, or snaps when SmoothPosition is false.
        if (SpectatingEntity)
            transform.position = targetPosition;
        else
            transform.position = Vector3.Lerp(transform.position, targetPosition, SmoothPosition ? Time.unscaledDeltaTime : 1);
        if (!SpectateButton.IsSpectating)
        {
            Destroy(this);
        }

    }

    private float _lastTimeReset;
    /// <summary>
    /// Places the camera 2 + Scale*2 units from the entity along the offset returned by
    /// ObstacleRays and faces it. It zeroes the spring velocities so the next frames start at rest,
    /// and stamps the time used by the 5-second occlusion cooldown.
    /// </summary>
    private void ResetCameraPosition(Vector3 diff)
    {
        _lastTimeReset = Time.unscaledTime;
        float d;
        var i = diff.normalized * (2 + SpectatingEntity.Scale * 2);
        d = i.magnitude;
        _myVelocity = Vector3.zero;
        targetPosition = transform.position = SpectatingEntity.transform.position + SpectatingEntity.ObstacleRays(d)*d;
        _idealCameraPos = targetPosition;
        _followingPosition = SpectatingEntity.transform.position + SpectatingEntity.rigidbody.velocity*0.2f;
        _followingVelocity = Vector3.zero;
        targetRotation = Quaternion.LookRotation(_followingPosition - targetPosition,
                    Vector3.MoveTowards(transform.up, Vector3.up, Time.deltaTime * 30));
        transform.rotation = targetRotation;
    }

    private float _extraZoom = 1;

    /// <summary>
    /// Picks entities near the camera's x/z position, trying up to 100 random picks from the
    /// visible objects. Exceptions from the cast or indexing are swallowed and retried. If no try
    /// succeeds, the last assigned value stays.
    /// </summary>
    private void FindNewSpecatingEntity()
    {
        // Guards the delayed call arriving after this component has been destroyed.
        if (this == null)
            return;
        var tree = Map.Instance.Root.GetTreeFor(new Vector2(transform.position.x,
            transform.position.z));
        var l = tree.ObjectsVisible;
        for (var i = 0; i < 100; i++)
        {
            try
            {
                SpectatingEntity = (Assets.Code.LivingEntity) l[Random.Range(0, l.Count)];
                if (SpectatingEntity != null && !SpectatingEntity.Dead)
                {
                    // A zero reset time lets the occlusion check reposition the camera at once for
                    // the new target.
                    _lastTimeReset = 0;
                    _extraZoom = Random.Range(1, 1.5f);
                    break;
                }
            }
            catch (System.Exception)
            {
            }
            
        }
    }

    private void DelayedReset()
    {
        RunOnUnity.RunDelayed(3, FindNewSpecatingEntity);
    }
}
