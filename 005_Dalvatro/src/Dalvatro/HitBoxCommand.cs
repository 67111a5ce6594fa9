/*
 * A hit area shaped as an axis-aligned box, given by a center and a size. Init turns them into a
 * Bounds that is used to test positions.
 */
using System;
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    public class HitBoxCommand : AbstractHitAreaCommand
    {
        public Vector3 position = Vector3.zero;

        public Vector3 size = new Vector3(1, 1, 1);

        private Bounds bounds;

        /// <summary>
        /// Lets XmlSerializer omit a position that is close to zero; the field initializer restores
        /// zero when the command is read back.
        /// </summary>
        public bool ShouldSerializeposition()
        {
            return !VectorUtility.Approximately(position, Vector3.zero);
        }

        public override string GetDescriptiveCommandName()
        {
            return TextManager.Translate("HITBOX_COMMAND_NAME");

        }

        public override string GetDescriptiveCommandParams()
        {
            return TextManager.Translate("SIZE_COMMAND_PARAM") + this.size.ToString();
        }

        public override void Init(DorleniaStep step)
        {
            base.Init(step);
            // The Bounds is built only here, so changing position or size after Init does not
            // change the test.
            bounds = new Bounds(position, size);
        }

        protected override bool IsPositionInsideArea(Vector3 pos)
        {
            return bounds.Contains(pos);
        }
    }
}
