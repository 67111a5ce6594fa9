/*
 * Two folder matching modes, FULL_PATH or INCLUDE_FOLDER; FULL_PATH is the default.
 */
namespace Dorlenia
{
    public enum FolderMatchMode
    {
        FULL_PATH,
        INCLUDE_FOLDER
    }
}
