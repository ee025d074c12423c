// Stands in for UnityEngine.Camera, Light, ReflectionProbe, Projector and LODGroup. They hold the settings the game
// sets; nothing is rendered. Camera maps between world and screen points for a plain perspective (or orthographic)
// camera placed by its transform, over Screen.width x Screen.height.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [NonSerialized] private List<KeyValuePair<CameraEvent, CommandBuffer>> _buffers = new List<KeyValuePair<CameraEvent, CommandBuffer>>();

        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;

        public static Camera main
        {
            get
            {
                for (int i = 0; i < GameLoop.Objects.Count; i++)
                {
                    GameObject go = GameLoop.Objects[i];
                    if (go && go.tag == "MainCamera" && go.activeInHierarchy)
                    {
                        foreach (Component c in go.components)
                        {
                            Camera camera = c as Camera;
                            if (camera != null && camera.enabled)
                            {
                                return camera;
                            }
                        }
                    }
                }
                return null;
            }
        }

        public int pixelWidth
        {
            get { return Screen.width; }
        }

        public int pixelHeight
        {
            get { return Screen.height; }
        }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            _buffers.Add(new KeyValuePair<CameraEvent, CommandBuffer>(evt, buffer));
        }

        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            _buffers.RemoveAll(b => b.Key == evt && b.Value == buffer);
        }

        private Vector2 HalfExtent(float depth)
        {
            float aspect = (float)pixelWidth / pixelHeight;
            float halfHeight = orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            return new Vector2(halfHeight * aspect, halfHeight);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfExtent(local.z);
            return new Vector3((local.x / half.x + 1f) * 0.5f * pixelWidth, (local.y / half.y + 1f) * 0.5f * pixelHeight, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtent(position.z);
            var local = new Vector3((position.x / pixelWidth * 2f - 1f) * half.x, (position.y / pixelHeight * 2f - 1f) * half.y, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    public enum LightShadows
    {
        None,
        Hard,
        Soft
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
        public LightShadows shadows;
    }

    public class ReflectionProbe : Behaviour
    {
        public Vector3 size = new Vector3(10f, 10f, 10f);
        public ReflectionProbeClearFlags clearFlags = ReflectionProbeClearFlags.Skybox;
        public ReflectionProbeMode mode;
        public ReflectionProbeRefreshMode refreshMode;
        public int resolution = 128;
        public int cullingMask = -1;
        public float intensity = 1f;
        internal int RenderCount;

        public int RenderProbe()
        {
            RenderCount++;
            return RenderCount;
        }
    }

    public class Projector : Behaviour
    {
        public float orthographicSize = 10f;
    }

    public class LODGroup : Component
    {
    }
}
