// Stand-in for the NativeFilePicker plug-in: a desktop grants access and picks modally; the user "picks" NextPick (none is a cancel).
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

public static class NativeFilePicker
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }
    public delegate void FilePickedCallback(string path);

    /// <summary>The file the user picks in the next picker, as the device would hand it; cleared when used.</summary>
    public static string NextPick;

    public static bool IsFilePickerBusy() => false;
    public static Permission CheckPermission(bool readPermissionOnly = false) => Permission.Granted;
    public static Permission RequestPermission(bool readPermissionOnly = false) => Permission.Granted;
    public static Task<Permission> RequestPermissionAsync(bool readPermissionOnly = false) => Task.FromResult(Permission.Granted);

    /// <summary>On a desktop a file type is its extension.</summary>
    public static string ConvertExtensionToFileType(string extension) => extension;

    public static Permission PickFile(FilePickedCallback callback, params string[] allowedFileTypes)
    {
        string pick = NextPick;
        NextPick = null;
        if (pick != null && allowedFileTypes.Length > 0 &&
            !allowedFileTypes.Any(t => string.Equals(t.TrimStart('.'), Path.GetExtension(pick).TrimStart('.'), StringComparison.OrdinalIgnoreCase)))
            pick = null;
        callback?.Invoke(pick);
        return Permission.Granted;
    }
}
