/*
 * Three color targets: text, background and border; TEXT is the default value.
 */
namespace Dalvatro
{
    public enum ColorType
    {
        TEXT,
        BACKGROUND,
        BORDER
    }
}
