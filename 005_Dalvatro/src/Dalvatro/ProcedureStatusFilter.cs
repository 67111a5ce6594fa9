/*
 * Three filters for procedures, with All as 0 and so the default.
 */
namespace Dalvatro
{
    public enum ProcedureStatusFilter
    {
        All,
        Procedure,
        Draft
    }
}
