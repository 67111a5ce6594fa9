/*
 * Holds scene-wide dissolve settings that the dissolve controllers read. It also pads height
 * bounds so that the dissolve edge and its halo lie past the mesh at either end.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Dorlenia.Lib3D
{
    public class ManagerDissolvenza : SingleAccessPoint<ManagerDissolvenza>
    {
        public float minY = 0;
        public float adjustedMinY => AdjustMin(minY);
        public bool beginVisible = false;
        public bool beginVisibleMulti = false;
        public float maxY = 4;

        public float duration = 2;
        public bool autoDisable = true;

        [Header("MultiMaterial Params")]
        public float durationMulti = 0.2f;
        public bool autoDisableMulti = true;

        [Header("Shader Params")]
        public float dissolveSize = 0.3f;
        public float haloThickness = 0.2f;
        [ColorUsage(true, true)]
        public Color dissolveHaloColor = Color.white * 2;

        public Texture2D dissolveMask;

        [Header("Debug")]
        public bool debugKeyEnabled = false;

        public float adjustedMaxY => AdjustMax(maxY);

        /// <summary>
        /// With dissolveSize 0.3, a minY of 0 becomes -0.3. With haloThickness 0.2, AdjustMax turns
        /// a maxY of 4 into 4.21.
        /// </summary>
        public float AdjustMin(float y)
        {
            return y - dissolveSize;
        }

        public float AdjustMax(float y)
        {
            return y + haloThickness + 0.01f;
        }

    }
}
