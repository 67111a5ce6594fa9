/*
 * Translation states, with NONE as 0 and so the default.
 */
namespace Dalvatro
{
    public enum ProcedureTranslationStatus
    {
        NONE,
        DEFAULT,
        AI_MADE,
        USER_MADE
    }
}
