// Stands in for UnityEngine.Rendering: CommandBuffer (records the commands it is given; nothing executes them),
// ShadowCastingMode, CameraEvent, BuiltinRenderTextureType, RenderTargetIdentifier and the reflection probe enums.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }

    public enum CameraEvent
    {
        BeforeImageEffects = 12,
        AfterImageEffects = 13,
        AfterEverything = 18
    }

    public enum BuiltinRenderTextureType
    {
        CameraTarget = 2,
        Depth = 3
    }

    public enum ReflectionProbeClearFlags
    {
        Skybox = 1,
        SolidColor = 2
    }

    public enum ReflectionProbeMode
    {
        Baked,
        Realtime,
        Custom
    }

    public enum ReflectionProbeRefreshMode
    {
        OnAwake,
        EveryFrame,
        ViaScripting
    }

    public struct RenderTargetIdentifier
    {
        public readonly BuiltinRenderTextureType Type;
        public readonly int NameID;

        public RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            Type = type;
            NameID = -1;
        }

        public RenderTargetIdentifier(int nameID)
        {
            Type = 0;
            NameID = nameID;
        }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            return new RenderTargetIdentifier(type);
        }

        public static implicit operator RenderTargetIdentifier(int nameID)
        {
            return new RenderTargetIdentifier(nameID);
        }

        public override string ToString()
        {
            return NameID >= 0 ? "id " + NameID : Type.ToString();
        }
    }

    public class CommandBuffer
    {
        public string name { get; set; } = "";

        internal readonly List<string> Commands = new List<string>();

        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            Commands.Add("GetTemporaryRT id " + nameID + " " + width + "x" + height + " " + format);
        }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest)
        {
            Commands.Add("Blit " + source + " -> " + dest);
        }

        public void DrawRenderer(Renderer renderer, Material material)
        {
            Commands.Add("DrawRenderer " + renderer.name + " with " + (material != null ? material.name : "no material"));
        }

        public void SetGlobalTexture(string name, RenderTargetIdentifier value)
        {
            Commands.Add("SetGlobalTexture " + name + " = " + value);
        }
    }
}
