/*
 * Implements an egg that hatches after a delay followed by ten hatch ticks. On hatching it hides
 * its renderer, fires `OnHatch`, gives `ToHatch` a `PlayerController` when `IsPlayer` is set,
 * swaps two child objects and removes itself 5 s later. `OnEnable`, `OnDisable` and
 * `HatchAnimation` keep the `MyQuest` egg counts for player eggs. `FixedUpdate` and the collision
 * handlers make it sink and stick to layer-8 colliders above water, and `GetMaterial` caches
 * tinted egg materials per entity.
 */
using Assets.Code;
using Assets.Code.GameLogic;
using Assets.Code.GameLogic.Audio;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.GameLogic.UI;
using Assets.Code.Generic;
using Assets.Code.Things;
using Assets.Code.Things.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class EggSphere : ActiveThing
{
    public Action OnHatch;

    public LivingEntity ToHatch;

    /// <summary>
    /// Hatching happens once this reaches 10.
    /// </summary>
    public int HatchTicks { get { return _hatchTicks; } }
    public float Magnitude { get; set; }
    public Type ToHatchAdultType { get; set; }
    public bool IsPlayersEgg { get; set; }

    private float TimeRatio = 0.1f;

    private float _hatchTickDelay = 1;

    private int _hatchTicks;
    public bool IsPlayer;

    private bool hatched;
    private bool Stuck;
    private float _hatchDelay;
    public float HatchDelay
    {
        get { return _hatchDelay; }
        set
        {
            _hatchDelay = value;
        }
    }

    protected override void Update()
    {
        _hatchTickDelay -= Time.deltaTime;

        // An egg whose scale grows past 10 is destroyed.
        if (Scale > 10)
            Destroy(gameObject);

        if (!hatched && _hatchDelay > GameConfig.Instance.HatchDelay) // если яйцо не вылупили, и время вылупа прошло
        {
            // For HatchSpeed 0 the threshold is 95, about a 5% chance per frame; at HatchSpeed 1
            // it is 100, which the float range never exceeds. Player eggs skip this and gain ticks
            // only through direct `DoHatchTick` calls.
            if (!IsPlayer && UnityEngine.Random.Range(0f, 100f) > 95f + GameConfig.Instance.HatchSpeed * 5f)    // то тикаем вероятностью вылупа
            {
                DoHatchTick();
            }

            // Returns until ten ticks have been made; `hatched` is then set, so the hatch steps
            // run only once.
            if (_hatchTicks < 10)
                return;
            GetComponent<Renderer>().enabled = false;

            if (OnHatch != null)
                OnHatch();

            if (IsPlayer)
            {
                ToHatch.gameObject.AddComponent<Assets.Code.PlayerController>();
            }

            transform.GetChild(0).gameObject.SetActive(true);
            transform.GetChild(1).gameObject.SetActive(false);

            StartCoroutine(HatchAnimation());

            hatched = true;

            if (IsPlayer)
            {
                Dialogue.CloseAll();
            }
        }
        else
        {
            _hatchDelay += Time.deltaTime;
            if (IsPlayer)
            {
                // Player eggs also add `GameConfig.Asset.HatchDelay` each frame on top of the
                // elapsed time.
                _hatchDelay += GameConfig.Asset.HatchDelay;
            }
        }
    }

    /// <summary>
    /// Cache is static, so all eggs share one material per entity. The egg's material is cloned and
    /// tinted with the hue of the entity's `Eye` `_skinColor`, with saturation 0.6, value 0.9 and
    /// alpha 0.85. For example, red (1,0,0) becomes (0.9,0.36,0.36). If the colour lookup throws,
    /// nothing is cached.
    /// </summary>
    public Material GetMaterial(LivingEntity e)
    {
        if (_materials == null)
        {
            _materials = new Dictionary<LivingEntity, Material>();
        }

        if (!_materials.ContainsKey(e))
        {
            var mat = Instantiate(GetComponent<Renderer>().material);
            try
            {
                var c = e.GetComponentInChildren<Eye>(true).DefaultMaterial.GetColor("_skinColor");
                mat.name = "EGG MAT: " + e.name + " (" + c + ")";
                float h, s, v;
                Color.RGBToHSV(c, out h, out s, out v);
                s = 0.6f;
                v = 0.9f;
                c = Color.HSVToRGB(h, s, v);
                c.a = 0.85f;
                mat.SetColor("_Color", c);
            }
            catch (Exception)
            {
                throw;
            }
            _materials.Add(e, mat);
        }

        return _materials[e];
    }

    private static Dictionary<LivingEntity, Material> _materials;
    public override float GetExpValue()
    {
        // Constant experience value: 0.5 * 5 * 1.15 = 2.875.
        return 0.5f * 5 * 1.15f;
    }

    #region Unity\Networking methods
    void OnEnable()
    {
        if (IsPlayersEgg)
        {
            // `TotalEggsLaid` only ever rises here, while `EggsLaid` is given back in `OnDisable`.
            MyQuest.EggsLaid++;
            MyQuest.TotalEggsLaid++;
        }
    }

    void OnDisable()
    {
        if (IsPlayersEgg)
        {
            MyQuest.EggsLaid--;
            // Clearing the flag stops a later re-enable or disable from counting this egg again.
            IsPlayersEgg = false;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // A null `ToHatch` fails the `Baby` check, so only an inactive `Baby` lowers the fish
        // count kept under its adult's name.
        if (ToHatch == null || !ToHatch.gameObject.activeSelf)
        {
            if (ToHatch is Baby)
            {
                LivingEntity.FishAmountList[(ToHatch as Baby).AdultFish.name]--;
            }
        }
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if (rigidbody == null)
            return;

        rigidbody.interpolation = RigidbodyInterpolation.Interpolate;

        // While awake and not stuck, the egg gains 0.1 downward velocity each physics step; once
        // stuck, its velocity is held at zero.
        if (!rigidbody.IsSleeping())
        {
            if (!Stuck)
                rigidbody.AddForce(Vector3.down / 10, ForceMode.VelocityChange);
            else
            {
                rigidbody.velocity = Vector3.zero;
            }
        }
    }
    #endregion

    public void DoHatchTick()
    {
        // After each tick the next one is blocked for a random 0.1–0.5 s. `Random.Range(2, 3)` on
        // ints always returns 2, so each nudge is a random sideways and downward direction
        // doubled.
        if (rigidbody && _hatchTickDelay < 0f)
        {
            _hatchTicks++;
            _hatchTickDelay = UnityEngine.Random.Range(0.1f, 0.5f);

            rigidbody.AddForce(new Vector3(UnityEngine.Random.Range(-1f, 1f), -0.5f, UnityEngine.Random.Range(-1f, 1f)) * UnityEngine.Random.Range(2, 3), ForceMode.VelocityChange);

            // Player eggs always play the sound; others play it only for 51–99 out of 0–99, about
            // 49%.
            if (UnityEngine.Random.Range(0, 100) > 50 || IsPlayer)            // и тут власть случайности
            {
                Audiomanager.Instance.PlaySoundEffectMixer("egg_hatch_tick_0" + UnityEngine.Random.Range(1, 5), Position, 1.5f, false, "fish_egg", 0f);
            }
        }
    }

    protected virtual void OnCollisionEnter(Collision collision)
    {
        // Sticking needs both being above water and touching layer 8, while leaving any layer-8
        // collider clears it.
        if (IsAboveWaterLevel && collision.collider.gameObject.layer == 8)
        {
            Stuck = true;
            GetRigidbody.velocity = Vector3.zero;
        }
    }

    protected virtual void OnCollisionExit(Collision collision)
    {
        if (collision.collider.gameObject.layer == 8)
        {
            Stuck = false;
        }
    }

    /// <summary>
    /// Counts the hatch and clears the flag so a later `OnDisable` does not lower `EggsLaid`, then
    /// calls `Remove` after 5 s.
    /// </summary>
    private IEnumerator HatchAnimation()
    {
        if (IsPlayersEgg)
        {
            MyQuest.EggsHatched++;
            IsPlayersEgg = false;
        }
        yield return new WaitForSeconds(5f);
        Remove();
    }
}
