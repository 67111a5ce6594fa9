using UnityEngine;

namespace Dalvatro {
    public class ImageUtils
    {
        // defining the biggest ratio for a customer logo to show in horizontal
        private static readonly float RATIO_21_9 = 2.33f;

        public static float CalculateHorizontalDim(float verticalDim, Sprite spriteToSize)
        {
            // With texture 400x100 and height 50, ratio 4 exceeds 2.33, so width is 116.5; a
            // 200x100 texture gives 100.
            var ratio = (float)spriteToSize.texture.width / spriteToSize.texture.height;
            
            // if ratio is too big let the image expand to the maximum we reserved in the layout element
            if (ratio > RATIO_21_9)
            {
                return RATIO_21_9 * verticalDim;
            }

            //otherwise let the image keep its aspect ratio
            
            return ratio * verticalDim;
        }
    }
}
