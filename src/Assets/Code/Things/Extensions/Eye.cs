/*
 * Animates one eye of a living entity at runtime: it eases the eye's roll toward an anger tilt,
 * resizes it from the owner's scale and pushes lid and iris values to every child renderer through
 * one shared MaterialPropertyBlock. Start, in play mode only, registers the eye with its owner,
 * hooks growth and quality events, may swap in the Halloween material and assigns DefaultMaterial,
 * whose setter rebuilds the renderer list and block and reads the material's default values.
 * Update depends on that setter having run, since it reads _currentBlock, _renderers and the
 * stored defaults; in edit mode Update only rebinds Main.
 */
using System.Collections.Generic;
using Assets.Code.GameLogic.UI.Settings;
using UnityEngine;
using UnityEngine.Serialization;
using Assets.Code.GameLogic;
using Assets.Code.GameLogic.Things;
using Assets.Code.GameLogic.UI.Settings;
using Settings = Assets.Code.GameLogic.UI.Settings;


namespace Assets.Code.Things.Extensions
{
    [ExecuteInEditMode]
    public class Eye : MonoBehaviour
    {

        public EyeType Type;
        public LivingEntity Main;

        private Vector3 defaultEulers;

        private Vector3 DefaultSize;

        private float updateTime;

        public enum EyeType
        {
            Left,
            Right
        }

        private List<Renderer> _renderers;

        private Material _defaultMaterial;

        public MaterialPropertyBlock _currentBlock;

        /// <summary>
        /// The getter lazily caches the first child renderer's shared material, inactive children
        /// included.
        /// </summary>
        public Material DefaultMaterial
        {
            get
            {
                if (_defaultMaterial == null)
                {
                    _defaultMaterial = GetComponentInChildren<Renderer>(true).sharedMaterial;
                }
                return _defaultMaterial;
            }
            set
            {
                // Assigning the current material again does nothing, so the renderer list and
                // block are rebuilt only on a real change.
                if (_defaultMaterial != value)
                {
                    _defaultMaterial = value;
                    _renderers = new List<Renderer>();
                    _currentBlock = new MaterialPropertyBlock();
                    _renderers.AddRange(GetComponentsInChildren<Renderer>());
                    bool compatible = _defaultMaterial.HasProperty("_vieckoSlide");

                    foreach (Renderer renderer in _renderers)
                    {
                        renderer.sharedMaterial = _defaultMaterial;
                    }
                    // A material without the slide property gets no flip value, so the left eye is
                    // mirrored through a negative local z scale instead.
                    if (!compatible && Type == EyeType.Left)
                    {
                        Vector3 scale = transform.localScale;
                        scale.z = -Mathf.Abs(transform.localScale.z);
                        transform.localScale = scale;
                    }
                    // Defaults are captured here so Update can add its animated offsets on top of
                    // them.
                    if (_renderers.Count > 0 && compatible)
                    {
                        _defaultSlide = _defaultMaterial.GetFloat("_vieckoSlide");
                        _defaultOffset = _defaultMaterial.GetVector("_duhovkaOffset");
                        _defaultScale = _defaultMaterial.GetFloat("_eyeScale");
                        _currentBlock.SetFloat("_scale", 1f);
                        _currentBlock.SetFloat("_flip", Type == EyeType.Left ? -1f : 1f);
                        _currentBlock.SetFloat("_vieckoSlide", _defaultSlide);
                        _currentBlock.SetColor("_bielkoColor", _defaultMaterial.GetColor("_bielkoColor"));
                    }
                }

            }
        }

        void Start()
        {
            // Removes any mirroring left on the transform before DefaultSize is captured below.
            if (Application.isPlaying)
            {
                if (transform.localScale.z < 0)
                {
                    transform.localScale = new Vector3
                        (transform.localScale.x,
                        transform.localScale.y,
                        -transform.localScale.z);
                }
            }
            if (Application.isPlaying)
            {
                // Eyes start disabled at quality 1 or lower; later quality changes go through
                // ReQualtiy, which needs a level above 3.
                enabled = Settings.Graphics.Quality > 1;
                Settings.Graphics.OnQualityChange += ReQualtiy;
                defaultEulers = transform.localEulerAngles;
                if (Main != null) Main.AddEye(this);

                if (Main != null)
                {
                    DefaultSize = transform.localScale;
                    transform.localScale = NormalScale();
                    // The growth argument is ignored because NormalScale reads Main.Scale
                    // directly.
                    Main.OnGrow += delegate (float f)
                    {
                        transform.localScale = NormalScale();
                    };
                }
                if (Settings.Gameplay.GM == Settings.Gameplay.Mode.Halloween && !(Main is Zombie))
                {
                    DefaultMaterial = AutoSerializedAsset<MaterialManager>.Instance.ZombieEyeMaterial;
                }




                var renderer = GetComponentInChildren<Renderer>(true);
                if (renderer == null)
                {
                    Debug.LogError("Null renderer: "+Main.name);
                }
                // Goes through the setter to build the renderer list and block; in Halloween mode
                // the renderer already holds the swapped material, so the setter returns early.
                DefaultMaterial = renderer.sharedMaterial;

                if (_renderers == null)
                {
                    _renderers = new List<Renderer>();

                    _renderers.AddRange(GetComponentsInChildren<Renderer>());
                }

                foreach (var renderer1 in _renderers)
                {
                    renderer1.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    renderer1.motionVectors = false;

                    renderer1.SetPropertyBlock(_currentBlock);
                }
            }
        }

        private void ReQualtiy(int obj)
        {
            enabled = obj > 3;
        }

        void OnDestroy()
        {
            Settings.Graphics.OnQualityChange -= ReQualtiy;
        }

        private float _defaultSlide;
        private float _slide;

        private float _defaultScale;
        private Vector3 _defaultOffset;
        private Vector3 _offset;

        void Update()
        {
            if (!Application.isPlaying)
            {
                Main = GetComponentInParent<LivingEntity>();
                return;
            }
            // Once the owner drops out of high detail, the eye disables itself and stops
            // animating.
            if (!Main.HighDetail)
            {
                enabled = false;
                return;
            }
            // Anger adds a roll of Anger × 45 degrees (Anger 1 gives 45°); the rotation covers a 5
            // × deltaTime fraction per frame and is written only when it changes by more than one
            // degree.
            Quaternion targetRotation = Quaternion.Lerp(transform.localRotation, Quaternion.Euler(defaultEulers + new Vector3(0, 0, Main.Anger * 45)), Time.deltaTime * 5);
            if (Quaternion.Angle(rotation, targetRotation) > 1)
            {
                transform.localRotation = rotation = targetRotation;
            }

            // Scale is written only when x moves by more than 0.0001, so a settled eye skips the
            // transform write.
            Vector3 targetScale = Vector3.Lerp(transform.localScale, NormalScale(), Time.deltaTime * 5);
            if (System.Math.Abs(scale.x - targetScale.x) > 0.0001f)
            {
                transform.localScale = scale = targetScale;
            }
            if (_currentBlock != null)
            {
                var v = _defaultSlide + Main.EyeSlide * 2;
                _slide = v;
                _currentBlock.SetFloat("_vieckoSlide", _slide);
                // Focus is clamped to [-1, 1] and shifts the iris along x; e.g. Focus 1 with a
                // default scale of 0.5 gives 1 / 0.5 × 0.075 = 0.15.
                var vector3 = _defaultOffset + (Mathf.Clamp(Main.Focus, -1, 1) * Vector3.right) / _defaultScale * 0.075f;
                _offset = vector3;
                _currentBlock.SetVector("_duhovkaOffset", _offset);
                foreach (var render2 in _renderers)
                {
                    render2.SetPropertyBlock(_currentBlock);
                }
            }
        }

        private Quaternion rotation;
        private Vector3 scale;

        /// <summary>
        /// Factor is 2 − Scale/1.2 clamped to [1, 1.75]: Scale 0.6 gives 1.5, Scale 1.2 or more
        /// gives 1, Scale near 0 caps at 1.75, so smaller owners get relatively larger eyes.
        /// </summary>
        Vector3 NormalScale()
        {
            return DefaultSize*Mathf.Clamp(2 - Main.Scale/1.2f, 1, 1.75f);
        }
    }
}
