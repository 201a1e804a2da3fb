// Part of the stand-in for the Unity engine (see README.md): the Post-processing Stack v2 and the Standard Assets image effects are plain; they hold their settings and change no image, as nothing is drawn.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Rendering.PostProcessing
{
    public abstract class ParameterOverride
    {
        public bool overrideState;

        internal abstract void CopyFrom(ParameterOverride other);
    }

    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;

        public ParameterOverride()
        {
        }

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }

        internal override void CopyFrom(ParameterOverride other)
        {
            ParameterOverride<T> source = (ParameterOverride<T>)other;
            overrideState = source.overrideState;
            value = source.value;
        }
    }

    [Serializable]
    public sealed class BoolParameter : ParameterOverride<bool>
    {
    }

    [Serializable]
    public sealed class FloatParameter : ParameterOverride<float>
    {
    }

    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
        public BoolParameter enabled = new BoolParameter();

        // A copy with its own parameters, as the volume's profile instance needs.
        internal PostProcessEffectSettings Copy()
        {
            PostProcessEffectSettings copy = (PostProcessEffectSettings)CreateInstance(GetType());
            copy.active = active;
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                ParameterOverride source = field.GetValue(this) as ParameterOverride;
                ParameterOverride target = field.GetValue(copy) as ParameterOverride;
                if (source != null && target != null) target.CopyFrom(source);
            }
            return copy;
        }
    }

    public sealed class Bloom : PostProcessEffectSettings
    {
    }

    public sealed class AmbientOcclusion : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter();
    }

    public sealed class ScreenSpaceReflections : PostProcessEffectSettings
    {
    }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            foreach (PostProcessEffectSettings effect in settings)
            {
                T match = effect as T;
                if (match != null)
                {
                    outSetting = match;
                    return true;
                }
            }
            outSetting = null;
            return false;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        private PostProcessProfile internalProfile;

        public PostProcessProfile sharedProfile;
        public float weight = 1f;

        // The first use gives the volume its own copy of the shared profile, as the stack does.
        public PostProcessProfile profile
        {
            get
            {
                if (internalProfile == null)
                {
                    internalProfile = ScriptableObject.CreateInstance<PostProcessProfile>();
                    if (sharedProfile != null)
                    {
                        foreach (PostProcessEffectSettings effect in sharedProfile.settings)
                        {
                            internalProfile.settings.Add(effect.Copy());
                        }
                    }
                }
                return internalProfile;
            }
        }
    }

    public sealed class PostProcessLayer : MonoBehaviour
    {
        /// <summary>
        /// The post-processing stack's enum also has SubpixelMorphologicalAntialiasing at 2, which
        /// this one leaves out.
        /// </summary>
        public enum Antialiasing
        {
            None = 0,
            FastApproximateAntialiasing = 1,
            TemporalAntialiasing = 3
        }

        public Antialiasing antialiasingMode = Antialiasing.None;
    }
}

namespace UnityStandardAssets.ImageEffects
{
    using UnityEngine;

    // The base of the Standard Assets image effects that render through a material made from a shader.
    public class ImageEffectBase : MonoBehaviour
    {
        private Material m_Material;

        public Shader shader;

        protected virtual void Start()
        {
            // Only a missing shader turns the effect off here; the Standard Assets base also turns
            // it off when the system or the shader does not support image effects.
            if (shader == null) enabled = false;
        }

        protected Material material
        {
            get
            {
                if (m_Material == null)
                {
                    m_Material = new Material(shader);
                    m_Material.hideFlags = HideFlags.HideAndDontSave;
                }
                return m_Material;
            }
        }

        protected virtual void OnDisable()
        {
            if (m_Material) DestroyImmediate(m_Material);
        }
    }

    public class BlurOptimized : MonoBehaviour
    {
        [Range(0.0f, 10.0f)] public float blurSize = 3.0f;
    }

    public class ColorCorrectionCurves : MonoBehaviour
    {
    }
}
