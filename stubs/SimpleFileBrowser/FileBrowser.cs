// Stand-in for SimpleFileBrowser's FileBrowser dialog: nothing is drawn; the user "picks" NextPick, else the initial file or the first matching file of the initial folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SimpleFileBrowser
{
    public struct FileSystemEntry
    {
        public readonly string Path;
        public readonly string Name;
        public readonly string Extension;
        public readonly bool IsDirectory;

        public FileSystemEntry(string path, bool isDirectory)
        {
            Path = path;
            Name = System.IO.Path.GetFileName(path);
            Extension = isDirectory ? string.Empty : System.IO.Path.GetExtension(path);
            IsDirectory = isDirectory;
        }
    }

    public static class FileBrowserHelpers
    {
        public static string GetDirectoryName(string path) => Path.GetDirectoryName(path);
        public static string GetFilename(string path) => Path.GetFileName(path);
    }

    public static class FileBrowser
    {
        public delegate void OnSuccess(string[] paths);
        public delegate void OnCancel();
        public delegate bool FileSystemEntryFilter(FileSystemEntry entry);
        public enum PickMode { Files = 0, Folders = 1, FilesAndFolders = 2 }

        public class Filter
        {
            public readonly string name;
            public readonly string[] extensions;

            public Filter(string name, params string[] extensions) { this.name = name; this.extensions = extensions; }

            internal bool Matches(string extension) =>
                extensions == null || extensions.Length == 0 ||
                extensions.Any(e => string.Equals(e.TrimStart('.'), extension.TrimStart('.'), StringComparison.OrdinalIgnoreCase));
        }

        static List<Filter> filters = new List<Filter>();
        static OnCancel pendingCancel;
        static GameObject dialog;

        /// <summary>The path the user picks in the next dialog, as a device would hand it; cleared when used.</summary>
        public static string NextPick;
        /// <summary>The dialog is an object of the scene, gone when the scene is.</summary>
        public static bool IsOpen => dialog != null;
        public static event FileSystemEntryFilter DisplayedEntriesFilter;

        /// <summary>
        /// showAllFilesFilter is ignored here; in SimpleFileBrowser, true adds an All Files filter
        /// to the list.
        /// </summary>
        public static void SetFilters(bool showAllFilesFilter, params IEnumerable<Filter> filters) => FileBrowser.filters = filters.ToList();
        public static void SetFilters(bool showAllFilesFilter, params IEnumerable<string> extensions) => filters = new List<Filter> { new Filter(null, extensions.ToArray()) };

        /// <summary>Opens the dialog; the pick (or a cancel, when nothing matches) comes in the next frame.</summary>
        public static bool ShowLoadDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode, bool allowMultiSelection, string initialPath, string initialFilename, string title, string loadButtonText)
        {
            if (IsOpen) return false;
            GameObject shown = dialog = new GameObject(title);
            pendingCancel = onCancel;
            // pickMode and allowMultiSelection are ignored: the pick is one path, and without
            // NextPick always a file, whereas SimpleFileBrowser lets folders be picked.
            string pick = NextPick ?? Pick(initialPath, initialFilename);
            NextPick = null;
            EngineLoop.Post(() =>
            {
                if (!ReferenceEquals(dialog, shown)) return;
                Close();
                if (pick != null) onSuccess?.Invoke(new[] { pick });
                else onCancel?.Invoke();
            });
            return true;
        }

        public static void HideDialog(bool invokeCancelCallback)
        {
            if (!IsOpen) return;
            Close();
            if (invokeCancelCallback) pendingCancel?.Invoke();
        }

        static void Close()
        {
            Object.Destroy(dialog);
            dialog = null;
        }

        static string Pick(string folder, string fileName)
        {
            if (string.IsNullOrEmpty(folder)) folder = Directory.GetCurrentDirectory();
            if (!Directory.Exists(folder)) return null;
            return Directory.GetFiles(folder).OrderBy(f => Path.GetFileName(f) != fileName).ThenBy(f => f, StringComparer.Ordinal)
                .FirstOrDefault(f => (filters.Count == 0 || filters.Any(x => x.Matches(Path.GetExtension(f)))) &&
                    (DisplayedEntriesFilter == null || DisplayedEntriesFilter(new FileSystemEntry(f, false))));
        }
    }
}
