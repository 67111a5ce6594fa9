/*
 * Opens the device's native file picker through NativeFilePicker after requesting file permission,
 * and reports one picked path or a cancel through the given FileBrowser callbacks. An optional
 * custom extension list, kept in static fields, replaces the picker's type filter with a check
 * after picking. Every outcome of a pick, and a busy picker, clears that list again, so
 * SetCustomExtension must be called before each open that needs it.
 */
using System;
using System.Collections.Generic;
using SimpleFileBrowser;
using UnityEngine;

namespace FrameS
{
    public static class MobileFileBrowser
    {

        private static List<string> customExt = new List<string>();
        private static bool isCustomExt = false;

        public static bool IsOpen()
        {
            return NativeFilePicker.IsFilePickerBusy();
        }

        /// <summary>
        /// The caller's list object itself is stored, so the later Clear in ResetExt empties it
        /// too; entries are normalised only when compared.
        /// </summary>
        public static void SetCustomExtension(List<string> extensions)
        {
            customExt = extensions;
            customExt.ForEach(ext => ext.ToLowerInvariant().TrimStart('.'));
            isCustomExt = true;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it and the method returns at the permission
        /// request. When permission is refused, only a warning is logged and neither callback runs.
        /// </summary>
        public static async void RequestPermissionAndOpenFileBrowser(string[] formats,FileBrowser.OnSuccess onSuccess, FileBrowser.OnCancel onCancel, bool readPermissionOnly = false,bool needGallery = false)
        {
            NativeFilePicker.Permission permission = await NativeFilePicker.RequestPermissionAsync(readPermissionOnly);
            Debug.Log("Permission result: " + permission);

            if (permission == NativeFilePicker.Permission.Granted)
            {
                if (needGallery)
                {
                    OpenGalleryPicker(formats,onSuccess,onCancel);
                }
                else
                {
                    OpenFilePicker(formats,onSuccess,onCancel);
                }
            }
            else
            {
                Debug.LogWarning("Permission was not granted."); 
            }
        }

        private static void OpenFilePicker(string[] formats,FileBrowser.OnSuccess onSuccess, FileBrowser.OnCancel onCancel)
        {
            if (NativeFilePicker.IsFilePickerBusy()) {
                ResetExt();
                return;
            }

            // Types come from formats only when no custom list is set; with one, the picker gets
            // an empty type array and CheckCustomExtension screens the result instead.
            List<string> fileTypes = new List<string>();
            if (!isCustomExt && formats!=null)
            {
                foreach (string ff in formats)
                {
                    fileTypes.Add(NativeFilePicker.ConvertExtensionToFileType(ff.TrimStart('.')));
                }
            }

            NativeFilePicker.Permission permission = NativeFilePicker.PickFile(path =>
            {
                if (path == null)
                {
                    Debug.Log("Operation cancelled");
                    onCancel?.Invoke();
                    ResetExt();
                }
                else if (!CheckCustomExtension(path))
                {
                    Debug.LogWarning("Picked file has an unsupported extension: " + path);
                    onCancel?.Invoke();
                    ResetExt();
                }
                else
                {
                    Debug.Log("Picked file: " + path);
                    onSuccess?.Invoke(new[] { path });
                    ResetExt();
                }
            }, fileTypes.ToArray());
            
            Debug.Log("Permission result: " + permission);
            Debug.Log("Permission result: " + permission);
            

        }

        private static void OpenGalleryPicker(string[] formats,FileBrowser.OnSuccess onSuccess, FileBrowser.OnCancel onCancel)
        {
            Debug.LogError($"TODO");
        }
        
        private static void ResetExt()
        {
            customExt.Clear();
            isCustomExt = false;
        }
        
        /// <summary>
        /// Returns true unless a non-empty custom list is active; then it compares lower-case,
        /// dot-less extensions, so entry "PDF" or ".pdf" accepts "scan.pdf".
        /// </summary>
        private static bool CheckCustomExtension(string filePath)
        {
            if (isCustomExt)
            {
                if (customExt.Count == 0)
                {
                    return true;
                }
                string fileExt = System.IO.Path.GetExtension(filePath).ToLowerInvariant().TrimStart('.');
                return customExt.Exists(ext => ext != null && ext.ToLowerInvariant().TrimStart('.') == fileExt);
            }
            
            return true;
        }
        
    }
}
