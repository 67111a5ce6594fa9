/*
 * Translatable element kinds with fixed numbers; the PDF members hold 8 and 9, so the numbers
 * don't follow declaration order.
 */
namespace Dalvatro
{
    public enum ProcedureTranslatableElementType
    {
        PROC_TEXT = 0,
        PROC_IMAGE = 1,
        PROC_VIDEO = 2,
        PROC_PDF = 8,
        CHECKLIST_TEXT = 3,
        CHECKLIST_IMAGE = 4,
        TEXT_3D = 5,
        PANEL_IMAGE = 6,
        PANEL_VIDEO = 7,
        PANEL_PDF = 9
    }
}
