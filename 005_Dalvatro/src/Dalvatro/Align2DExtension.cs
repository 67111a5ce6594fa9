/*
 * Converts between the combined nine-way Align2D value and the separate vertical and horizontal
 * alignment enums nested in Show2DMessageCommand. ToAlign2D picks the row from the vertical value
 * and the column from the horizontal value. ToVerticalAlign and ToHorizontalAlign split a combined
 * value back into its row and its column. For the nine named values the conversions are inverses:
 * BOTTOM_CENTER splits into BOTTOM and CENTER, and those two recombine to BOTTOM_CENTER.
 */
namespace Dalvatro
{
    public static class Align2DExtension
    {
        /// <summary>
        /// The outer case fixes the row and the inner case fixes the column, so CENTER with RIGHT
        /// returns CENTER_RIGHT.
        /// </summary>
        public static Align2D ToAlign2D(this Show2DMessageCommand.VerticalAlign vertical, Show2DMessageCommand.HorizontalAlign horizontal)
        {
            switch (vertical)
            {
                case Show2DMessageCommand.VerticalAlign.TOP:
                    switch (horizontal)
                    {
                        case Show2DMessageCommand.HorizontalAlign.LEFT:
                            return Align2D.TOP_LEFT;
                        case Show2DMessageCommand.HorizontalAlign.CENTER:
                            return Align2D.TOP_CENTER;
                        case Show2DMessageCommand.HorizontalAlign.RIGHT:
                            return Align2D.TOP_RIGHT;
                    }
                    // Reached only when the horizontal value matches none of the three inner
                    // cases; control then falls through to the TOP_LEFT fallback below.
                    break;
                case Show2DMessageCommand.VerticalAlign.CENTER:
                    switch (horizontal)
                    {
                        case Show2DMessageCommand.HorizontalAlign.LEFT:
                            return Align2D.CENTER_LEFT;
                        case Show2DMessageCommand.HorizontalAlign.CENTER:
                            return Align2D.CENTER_CENTER;
                        case Show2DMessageCommand.HorizontalAlign.RIGHT:
                            return Align2D.CENTER_RIGHT;
                    }
                    break;
                case Show2DMessageCommand.VerticalAlign.BOTTOM:
                    switch (horizontal)
                    {
                        case Show2DMessageCommand.HorizontalAlign.LEFT:
                            return Align2D.BOTTOM_LEFT;
                        case Show2DMessageCommand.HorizontalAlign.CENTER:
                            return Align2D.BOTTOM_CENTER;
                        case Show2DMessageCommand.HorizontalAlign.RIGHT:
                            return Align2D.BOTTOM_RIGHT;
                    }
                    break;
            }
            // Fallback for any vertical or horizontal value outside the listed cases, such as an
            // undefined integer cast to the enum. It agrees with the TOP and LEFT defaults of the
            // two reverse conversions.
            return Align2D.TOP_LEFT;
        }

        /// <summary>
        /// Groups the nine combined values by their row prefix, and each group of three maps to the
        /// same vertical value.
        /// </summary>
        public static Show2DMessageCommand.VerticalAlign ToVerticalAlign(this Align2D align)
        {
            switch (align)
            {
                case Align2D.TOP_LEFT:
                case Align2D.TOP_CENTER:
                case Align2D.TOP_RIGHT:
                    return Show2DMessageCommand.VerticalAlign.TOP;
                case Align2D.CENTER_LEFT:
                case Align2D.CENTER_CENTER:
                case Align2D.CENTER_RIGHT:
                    return Show2DMessageCommand.VerticalAlign.CENTER;
                case Align2D.BOTTOM_LEFT:
                case Align2D.BOTTOM_CENTER:
                case Align2D.BOTTOM_RIGHT:
                    return Show2DMessageCommand.VerticalAlign.BOTTOM;
                // Values outside the nine named ones map to TOP, which agrees with the TOP_LEFT
                // fallback of ToAlign2D.
                default:
                    return Show2DMessageCommand.VerticalAlign.TOP;
            }
        }

        /// <summary>
        /// Groups by column suffix instead, so TOP_RIGHT, CENTER_RIGHT and BOTTOM_RIGHT all give
        /// RIGHT.
        /// </summary>
        public static Show2DMessageCommand.HorizontalAlign ToHorizontalAlign(this Align2D align)
        {
            switch (align)
            {
                case Align2D.TOP_LEFT:
                case Align2D.CENTER_LEFT:
                case Align2D.BOTTOM_LEFT:
                    return Show2DMessageCommand.HorizontalAlign.LEFT;
                case Align2D.TOP_CENTER:
                case Align2D.CENTER_CENTER:
                case Align2D.BOTTOM_CENTER:
                    return Show2DMessageCommand.HorizontalAlign.CENTER;
                case Align2D.TOP_RIGHT:
                case Align2D.CENTER_RIGHT:
                case Align2D.BOTTOM_RIGHT:
                    return Show2DMessageCommand.HorizontalAlign.RIGHT;
                default:
                    return Show2DMessageCommand.HorizontalAlign.LEFT;
            }
        }
    }
}
