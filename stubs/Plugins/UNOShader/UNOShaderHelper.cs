// Stand-in for UNOShader's UNOShaderHelper: the per-material UV animation settings that UNOShaderUVAnimate reads and advances.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UNOShaderHelper : MonoBehaviour
{
    /// <summary>One entry per material slot of the renderer, indexed like its sharedMaterials.</summary>
    public List<UNOShaderHelperData> materialsList = new List<UNOShaderHelperData>();

    [Serializable]
    public class UNOShaderHelperData
    {
        public List<UNOShaderAnimData> animate = new List<UNOShaderAnimData>();

        [Serializable]
        public class UNOShaderAnimData
        {
            public enum AnimateUVs
            {
                None,
                Scroll,
                Rotate
            }

            public AnimateUVs AnimateUV;
            /// <summary>Texture property whose offset scrolls, e.g. "_MainTex".</summary>
            public string propertyName;
            /// <summary>Matrix property the UV rotation is written to.</summary>
            public string matrix;
            /// <summary>True: this renderer's own material copies; false: the shared materials.</summary>
            public bool instantiate;
            public Vector2 UVOffset;
            /// <summary>UV units per second.</summary>
            public Vector2 ScrollSpeed;
            /// <summary>Accumulated rotation in degrees.</summary>
            public float UVRotate;
            /// <summary>Degrees per second.</summary>
            public float RotateSpeed;
            public Vector2 RotatePivot;
        }
    }
}
