/*
 * Holds one key-triggered facial expression: its key, a ramp time in seconds where 0 means
 * instant, the running ramp progress, and blend shape weights for each renderer.
 */
using UnityEngine;
using RootMotion.FinalIK;

namespace Tracking
{
    public class Expression
    {
        /// <summary>
        /// A struct, so changes must go through the array element; renderers are matched first by
        /// reference and then by rendererName.
        /// </summary>
        public struct MorphArray
        {
            public SkinnedMeshRenderer meshRenderer;
            public string rendererName;

            public float[] morphValues;
        };

        public string name { get; set; }
        public KeyCode key { get; set; }
        public float time { get; set; }
        public float currentTime { get; set; }
        public MorphArray[] morphArray;


    }
}
