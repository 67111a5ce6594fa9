/*
 * Two kinds of cell input, numeric or string; NUMERIC is the default.
 */
namespace Dalvatro
{
    public enum CellInputType
    {
        NUMERIC,
        STRING
    }
}
