using Assets.Code.GameLogic.Audio;
using Assets.Code.GameLogic.Things.Water;
using Assets.Code.GameLogic.UI.Server;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Generic;
using Assets.Code.Libaries.Generic;
using Assets.Code.Maps;
using Assets.Code.Shaders;
using Assets.Code.UI;
using Kino;
using PlayWay.Water;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityStandardAssets.ImageEffects;

namespace Assets.Code.GameLogic
{
    /// <summary>
    /// Keep reference to camera
    /// </summary>
    public class InGameCamera : Assets.Code.Generic.Monosingleton<InGameCamera>
    {
        private static bool _enabled = true;
        private bool _isAbove;


        public static CommandBuffer CommandBufferAfterImageEffects;
        public List<ParticleSystem> UnderWaterEffects;
        public List<ParticleSystem> AboveWaterEffects;
        public event Action OnEnterWater;
        public event Action OnExitWater;

        /// <summary>
        /// Reference to camera
        /// </summary>
        [HideInInspector]
        public new Camera camera;

        /// <summary>
        /// Camera position, updated every frame
        /// </summary>
        [HideInInspector]
        public static Vector3 CameraPosition;

        public static bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;

                if (Assets.Code.Generic.Monosingleton<InGameCamera>.Exists)
                {
                    Assets.Code.Generic.Monosingleton<InGameCamera>.Instance.gameObject.SetActive(value);
                }
            }
        }

        public float FogReduce { get; set; }

        public bool IsAbove
        {
            get { return _isAbove; }
            set
            {
                if (_isAbove != value)
                {
                    _isAbove = value;

                    if (!_isAbove && OnEnterWater != null)
                    {
                        OnEnterWater();
                    }
                    else if (_isAbove && OnExitWater != null)
                    {
                        OnExitWater();
                    }
                }
            }
        }

        /// <summary>
        /// When Start is called
        /// </summary>
        void Start()
        {
            //Avoid from running in editor
            if (!Application.isPlaying)
            {
                return;
            }

            gameObject.SetActive(InGameCamera.Enabled);

            //Fix of bug (motion is off)
            GetComponent<Kino.Motion>().enabled = false;
            GetComponent<Kino.Motion>().enabled = true;
            GetComponent<Kino.Motion>().enabled = false;

            //Fix post effects graphics
            RefreshSettings();

            if (JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.GameMode == Gameplay.Mode.Halloween)
            {
                RenderSettings.skybox = AutoSerializedAsset<MaterialManager>.Instance.NightSkybox;
                Audiomanager.Instance.Music.Play("Halloween", 4, true);
            }

            camera = GetComponent<Camera>();


            var imageEffectRT = Shader.PropertyToID("_CameraDepthTexture2");

             CommandBufferAfterImageEffects = new CommandBuffer();
            CommandBufferAfterImageEffects.name = "After image effects";
            
            CommandBufferAfterImageEffects.GetTemporaryRT(imageEffectRT, camera.pixelWidth, camera.pixelHeight, 0, FilterMode.Point, SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RFloat) ? RenderTextureFormat.RFloat : RenderTextureFormat.RHalf, RenderTextureReadWrite.Linear);


            CommandBufferAfterImageEffects.Blit(BuiltinRenderTextureType.Depth, imageEffectRT);
            CommandBufferAfterImageEffects.SetGlobalTexture("_DepthBuffer", imageEffectRT);
            camera.AddCommandBuffer(CameraEvent.AfterImageEffects, CommandBufferAfterImageEffects);

           

            StartCoroutine(RefreshAfterImageEffects(5));


            foreach (var e in UnderWaterEffects)
            {
                e.Stop(true);
            }

            OnEnterWater += delegate
            {
                camera.farClipPlane = 4099f;

                GetComponent<GlobalFog>().enabled = false;
                GetComponent<Bloom>().enabled = Assets.Code.GameLogic.UI.Settings.Graphics.Get(Assets.Code.GameLogic.UI.Settings.Graphics.Setting.BLOOM) > 0.5f;

                foreach (var e in UnderWaterEffects)
                {
                    e.Play(true);
                }

                foreach (var e in AboveWaterEffects)
                {
                    e.Stop(true);
                }

                Audiomanager.Instance.TransitionTo("UnderWater");

                PlayWay.Water.Water ww = Assets.Code.GameLogic.Things.Water.WaterLevel.Instance.Bottom.GetComponent<PlayWay.Water.Water>();

                if (ww.Geometry.GeometryType != WaterGeometry.Type.CustomMeshes)
                {
                    ww.Geometry.GeometryType = WaterGeometry.Type.RadialGrid;
                    ww.Geometry.tesselatedBaseVertexCount = 600 + 2000 * Assets.Code.GameLogic.UI.Settings.Graphics.Quality;
                    ww.Geometry.baseVertexCount = 600;
                    ww.Geometry.OnValidate(ww);
                }

                if (Assets.Code.GameLogic.UI.Settings.Graphics.Quality == 0)
                    ww.GetComponent<WindWaves>().Resolution = 32;

                if (Assets.Code.GameLogic.UI.Settings.Graphics.Quality == 1)
                    ww.GetComponent<WindWaves>().Resolution = 64;

                if (Assets.Code.GameLogic.UI.Settings.Graphics.Quality == 2)
                    ww.GetComponent<WindWaves>().Resolution = 128;

                if (Assets.Code.GameLogic.UI.Settings.Graphics.Quality == 3)
                    ww.GetComponent<WindWaves>().Resolution = 256;
            };


            OnExitWater += delegate
            {
                camera.farClipPlane = 4099f;

                GetComponent<GlobalFog>().enabled = true;
                GetComponent<Bloom>().enabled = false;

                foreach (var e in UnderWaterEffects)
                {
                    e.Stop(true);
                }

                foreach (var e in AboveWaterEffects)
                {
                    e.Play(true);
                }

                Audiomanager.Instance.TransitionTo("AboveWater");

                PlayWay.Water.Water ww = Assets.Code.GameLogic.Things.Water.WaterLevel.Instance.Bottom.GetComponent<PlayWay.Water.Water>();

                if (ww.Geometry.GeometryType != WaterGeometry.Type.CustomMeshes)
                {
                    ww.Geometry.GeometryType = WaterGeometry.Type.RadialGrid;
                    ww.Geometry.tesselatedBaseVertexCount = 600 + 2000 * Assets.Code.GameLogic.UI.Settings.Graphics.Quality;
                    ww.Geometry.baseVertexCount = 600;
                    ww.Geometry.OnValidate(ww);
                }

                if (Assets.Code.GameLogic.UI.Settings.Graphics.Quality == 0)
                    ww.GetComponent<WindWaves>().Resolution = 32;

                if (Assets.Code.GameLogic.UI.Settings.Graphics.Quality == 1)
                    ww.GetComponent<WindWaves>().Resolution = 64;

                if (Assets.Code.GameLogic.UI.Settings.Graphics.Quality == 2)
                    ww.GetComponent<WindWaves>().Resolution = 128;

                if (Assets.Code.GameLogic.UI.Settings.Graphics.Quality == 3)
                    ww.GetComponent<WindWaves>().Resolution = 256;
            };
            PositionToMap();
        }

        /// <summary>
        /// Apply lightness settings
        /// </summary>
        void Update()
        {
            if (Application.isPlaying)
            {
                if (Map.Instance == null)
                {
                    return;
                }

                float trans = 1.15f + (5 + transform.position.y) / Map.Instance.MaxDepth;

                Map.Instance.Sun.color = Color.Lerp(Map.Instance.FogColor, Map.Instance.SunColor, trans);

                if (Assets.Code.GameLogic.UI.Settings.Graphics.Get(Assets.Code.GameLogic.UI.Settings.Graphics.Setting.GLOBAL_ILLUMINATION) > 0.5f)
                {
                    GetComponent<SEGI>().skyColor = Color32.Lerp(Color32.Lerp(Color.black, Map.Instance.FogColor, 0.05f), Map.Instance.FogColor, trans);
                    RenderSettings.ambientLight = Map.Instance.FogColor * 0.05f * (1 + Assets.Code.GameLogic.UI.Settings.Graphics.FogDistance * 6);
                    Map.Instance.Sun.intensity = Mathf.Lerp(0.05f, 0.9f, trans) * Mathf.Clamp(Map.Instance.Lightness, this._isAbove ? 1.1f : 0, 9);
                    GetComponent<SEGI>().sun = Map.Instance.Sun;
                }
                else
                {
                    Map.Instance.Sun.intensity = Mathf.Lerp(0.05f, 1f, trans) * Mathf.Clamp(Map.Instance.Lightness, this._isAbove ? 0.5f : 0, 9);
                    RenderSettings.ambientLight = Color32.Lerp(Color32.Lerp(Color.black, Map.Instance.FogColor, 0.05f * (1 + Assets.Code.GameLogic.UI.Settings.Graphics.FogDistance * 6)), Map.Instance.FogColor * (1 + Assets.Code.GameLogic.UI.Settings.Graphics.FogDistance), trans);
                }

                GetComponent<Camera>().enabled = !JsonMonoSingleton<ServerSettings, ServerSettings.B, ServerSettings.S, ServerSettings.I, ServerSettings.F>.Instance[ServerSettings.B.PowerHosting];

                if (Assets.Code.GameLogic.Things.Water.WaterLevel.Instance != null)
                {
                    IsAbove = transform.position.y > Assets.Code.GameLogic.Things.Water.WaterLevel.Instance.transform.position.y;
                }

                if (Input.GetKeyDown(KeyCode.F11))
                {
                    Assets.Code.Generic.Monosingleton<UICamera>.Instance.GetComponent<Camera>().enabled = !Assets.Code.Generic.Monosingleton<UICamera>.Instance.GetComponent<Camera>().enabled;
                }
            }
        }

        void LateUpdate()
        {
            CameraPosition = this.transform.position;
        }

        IEnumerator RefreshAfterImageEffects(float time)
        {
            while (true)
            {
                yield return new WaitForSeconds(time);
                Camera camera = this.GetComponent<Camera>();
                
                var imageEffectRT = Shader.PropertyToID("_CameraDepthTexture2");

                camera.RemoveCommandBuffer(CameraEvent.AfterImageEffects, CommandBufferAfterImageEffects);
                CommandBufferAfterImageEffects = new CommandBuffer();
                CommandBufferAfterImageEffects.name = "After image effects";
                
                CommandBufferAfterImageEffects.GetTemporaryRT(imageEffectRT, camera.pixelWidth, camera.pixelHeight, 0, FilterMode.Point, SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RFloat) ? RenderTextureFormat.RFloat : RenderTextureFormat.RHalf, RenderTextureReadWrite.Linear);

                CommandBufferAfterImageEffects.Blit(BuiltinRenderTextureType.Depth, imageEffectRT);
                CommandBufferAfterImageEffects.SetGlobalTexture("_DepthBuffer", imageEffectRT);
                camera.AddCommandBuffer(CameraEvent.AfterImageEffects, CommandBufferAfterImageEffects);

                foreach (var c in RenderAfterImageEffects.Alls)
                {
                    c.Value.DoIt();
                }
            }
        }
        /// <summary>
        /// Refresh settings
        /// </summary>
        void RefreshSettings()
        {
            GetComponent<Bloom>().enabled = Assets.Code.GameLogic.UI.Settings.Graphics.Get(Assets.Code.GameLogic.UI.Settings.Graphics.Setting.BLOOM) > 0.5f;
            GetComponent<SEGI>().enabled = Assets.Code.GameLogic.UI.Settings.Graphics.Get(Assets.Code.GameLogic.UI.Settings.Graphics.Setting.GLOBAL_ILLUMINATION) > 0.5f;

            if (Assets.Code.GameLogic.UI.Settings.Graphics.Get(Assets.Code.GameLogic.UI.Settings.Graphics.Setting.GLOBAL_ILLUMINATION) > 0.5f && Map.Instance != null)
            {
                this.GetComponent<SEGI>().sun = Map.Instance.Sun;
            }

            GetComponent<ScreenSpaceAmbientOcclusion>().enabled = Assets.Code.GameLogic.UI.Settings.Graphics.Get(Assets.Code.GameLogic.UI.Settings.Graphics.Setting.OCCULUSION) > 0.5f && LoadingScreen.SceneName != "Beta map";
            GetComponent<DepthOfField>().enabled = Assets.Code.GameLogic.UI.Settings.Graphics.Get(Assets.Code.GameLogic.UI.Settings.Graphics.Setting.DEPTH_BLUR) > 0.5f;
            GetComponent<Kino.Motion>().enabled = Assets.Code.GameLogic.UI.Settings.Graphics.Get(Assets.Code.GameLogic.UI.Settings.Graphics.Setting.DEPTH_BLUR) > 0.5f;
            GetComponent<VignetteAndChromaticAberration>().enabled = Assets.Code.GameLogic.UI.Settings.Graphics.Quality > 2;
        }

        /// <summary>
        /// Refresh settings on graphics change
        /// </summary>
        /// <param name="setting"></param>
        /// <param name="f"></param>
        void RefreshSettings(Assets.Code.GameLogic.UI.Settings.Graphics.Setting setting, float f)
        {
            this.RefreshSettings();
        }
        /// <summary>
        /// Refresh settings on quality change
        /// </summary>
        /// <param name="f"></param>
        void RefreshSettings(int f)
        {
            this.RefreshSettings();
        }
        void OnEnable()
        {
            this.RefreshSettings();
            Assets.Code.GameLogic.UI.Settings.Graphics.OnChange += new Action<Assets.Code.GameLogic.UI.Settings.Graphics.Setting, float>(this.RefreshSettings);
            Assets.Code.GameLogic.UI.Settings.Graphics.OnQualityChange += new Action<int>(this.RefreshSettings);
        }
        void OnDisable()
        {
            Assets.Code.GameLogic.UI.Settings.Graphics.OnChange -= new Action<Assets.Code.GameLogic.UI.Settings.Graphics.Setting, float>(this.RefreshSettings);
            Assets.Code.GameLogic.UI.Settings.Graphics.OnQualityChange -= new Action<int>(this.RefreshSettings);
        }

        public void PositionToMap()
        {
            //Set parent
            if (Map.Instance != null)
            {
                this.transform.parent = Map.Instance.StartCameraRoot;
                this.transform.localPosition = Vector3.zero;
                this.transform.localRotation = Quaternion.identity;
            }


        }
    }
}
