/*
 * A hit area shaped as a sphere around position, recomputed on every test.
 */
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    public class HitSphereCommand : AbstractHitAreaCommand
    {
        public Vector3 position = Vector3.zero;

        [System.ComponentModel.DefaultValue(0.1f)]
        public float radius = 0.1f;

        public bool ShouldSerializeposition()
        {
            return !VectorUtility.Approximately(position, Vector3.zero);
        }

        public override string GetDescriptiveCommandName()
        {
            return TextManager.Translate("HITSPHERE_COMMAND_NAME");
        }

        public override string GetDescriptiveCommandParams()
        {
            return TextManager.Translate("RADIUS_COMMAND_PARAM") + radius;
        }

        protected override bool IsPositionInsideArea(Vector3 pos)
        {
            // The edge counts as inside. Example: with radius 0.1 at the origin, point (0.05, 0,
            // 0) is inside, while (0.2, 0, 0) is outside.
            return (pos - position).magnitude <= radius;
        }
    }
}
