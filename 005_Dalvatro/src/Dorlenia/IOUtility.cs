/*
 * String and path helpers for file handling: sanitizing file names, reversibly encoding
 * punctuation as "(code)" tokens, case and diacritic transforms, wildcard mask matching, path and
 * URL combining and splitting, and filtered directory listing. The pieces chain together.
 * ValidateFileName runs RemoveDiacritics, which relies on SplitDiacritics and its per-character
 * fallback, and then StringToAlphaNum. PrepareNameForPrint undoes EncodeSpecialCharacters through
 * DecodeSpecialCharacters. The folder queries all split paths on the same pair of separators, and
 * the only static state is two read-only separator arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;
using UnityEngine;
using System.IO.Compression;

namespace Dorlenia
{
    public static class IOUtility
    {
        public enum FolderPosition { RelativeToProject, RelativeToAssets, RelativeToDesktop }

        /// <summary>
        /// Underscores become spaces before decoding, so an underscore that comes out of a decoded
        /// token survives: "my_file(46)txt" gives "MY FILE.TXT".
        /// </summary>
        public static string PrepareNameForPrint(string fileName)
        {
            fileName = fileName.Replace('_', ' ');
            fileName = DecodeSpecialCharacters(fileName);
            return fileName.ToUpper();
        }

        /// <summary>
        /// Replaces the platform's invalid file-name characters and also '.' and '$', so "a.b/c"
        /// becomes "a_b_c"; an extension dot is replaced too.
        /// </summary>
        public static string GetValidFileName(string fileName, char replacementChar = '_')
        {
            foreach (char ch in Path.GetInvalidFileNameChars())
                fileName = fileName.Replace(ch, replacementChar);

            // dots and dollar cannot be replaced by each other
            fileName = fileName.Replace('.', replacementChar);
            fileName = fileName.Replace('$', replacementChar);

            return fileName;
        }

        public static string StringToAlphaNum(string name, string replacement, bool strict = false)
        {
            String r = name;
            // Each disallowed character is replaced on its own. Strict mode keeps only ASCII
            // letters and digits, and the default also keeps '.', '_' and '-', so "a b!.txt" gives
            // "a_b_.txt".
            var regex = new Regex(strict ? @"[^A-Za-z0-9]" : @"[^A-Za-z0-9._-]");
            return regex.Replace(r, replacement);
        }

        public static string StringToAlphaNum(string name, char replacement = '_', bool strict = false)
        {
            return StringToAlphaNum(name, replacement.ToString(), strict);
        }

        /// <summary>
        /// Transforms the sentence in a CamelCase. Use removeSeparator to eliminate spaces or ignore them.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="wordSeparator"></param>
        /// <param name="removeSeparator"></param>
        /// <returns></returns>
        public static string StringToCamelCase(string text, char wordSeparator = ' ', bool removeSeparator = false)
        {
            // Null or empty input gives an empty string rather than throwing.
            if (String.IsNullOrEmpty(text))
                return "";

            // convert to lower case, split all words by space and iterate over them
            String[] splitted = text.ToLower().Split(wordSeparator);
            String result = "";

            bool isFirstWord = true;
            // remove spaces and format all words following the complex name convention
            foreach (String word in splitted)
            {
                // A separator is re-added before every piece after the first, including the empty
                // pieces from doubled separators. So "hello  WORLD" gives "Hello  World", or
                // "HelloWorld" with removeSeparator; the first word is capitalized too.
                if (!isFirstWord && !removeSeparator)
                    result += wordSeparator;

                if (word.Length > 0)
                    result += char.ToUpper((word)[0]) + word.Substring(1);
                isFirstWord = false;
            }

            return result;
        }

        /// <summary>
        /// Separate all diacritics from the base char (accent letters becomes base letter plus the diactritic)
        /// </summary>
        /// <param name="text"></param>
        /// <param name="replacement"></param>
        /// <returns></returns>
        public static string SplitDiacritics(string text, char replacement = '_')
        {
            try
            {
                // FormD decomposes accented letters. string.Normalize throws on ill-formed text
                // such as an unpaired surrogate, and the catch then falls back to normalizing one
                // character at a time.
                return text.Normalize(NormalizationForm.FormD);
            }
            catch
            {
                return NormalizeCharByChar(text, NormalizationForm.FormD, replacement);
            }
        }

        public static string RemoveDiacritics(string text, char replacement = '_')
        {
            var normalizedString = SplitDiacritics(text, replacement);
            var stringBuilder = new StringBuilder(normalizedString.Length);

            for (int i = 0; i < normalizedString.Length; i++)
            {
                char c = normalizedString[i];
                // Dropping non-spacing marks after decomposition turns "é" into "e"; the result is
                // then recomposed with FormC.
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    stringBuilder.Append(c);
            }

            return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
        }

        private static string NormalizeCharByChar(string text, NormalizationForm normalizationForm, char replacement)
        {
            StringBuilder result = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                try
                {
                    // Each character is normalized alone, and one that throws is swapped for the
                    // replacement character, so only the failing characters are lost.
                    result.Append(c.ToString().Normalize(normalizationForm));
                }
                catch
                {
                    result.Append(replacement);
                }
            }
            return result.ToString();
        }

        public static string PrettyPrint(int value)
        {
            // Uses group separators from the invariant culture: 1234567 gives "1,234,567" whatever
            // the machine's locale.
            return value.ToString("N0", CultureInfo.InvariantCulture);
        }

        public static string ValidateFileName(string fileName, char replacement = '-')
        {
            // The extension is kept apart and lower-cased, so only the base name goes through
            // diacritic removal and character filtering: "Café Menu.PNG" gives "Cafe_Menu.png".
            string ext = Path.GetExtension(fileName).ToLowerInvariant();

            // remove accents and non-alphanumeric characters
            fileName = RemoveDiacritics(Path.GetFileNameWithoutExtension(fileName), replacement);
            fileName = StringToAlphaNum(fileName);
            fileName = fileName.Replace(' ', replacement) + ext;
            return fileName;
        }

        public static string EncodeSpecialCharacters(string fileName)
        {
            string res = "";
            // Splitting with a capturing group keeps each non-word character as its own element.
            // "a.b c" splits into "a", ".", "b", " ", "c" and encodes as "a(46)b(32)c".
            // Parentheses are encoded too, which keeps decoding unambiguous.
            string[] splitted = Regex.Split(fileName, @"([^\w_])");

            foreach (var s in splitted)
            {
                // found special character?
                if (Regex.IsMatch(s, @"^[^\w_]$"))
                {
                    byte[] b = Encoding.ASCII.GetBytes(s);
                    foreach (int ch in b) res += "(" + ch + ")";
                }
                else res += s;
            }

            return res;
        }

        public static string DecodeSpecialCharacters(string fileName)
        {
            string res = "";
            // Only "(digits)" tokens are decoded, so "(46)" becomes '.'. A number too large for
            // int throws Exception, and one beyond the char range makes Convert.ToChar throw.
            string[] splitted = Regex.Split(fileName, @"(\(\d+\))");

            foreach (var s in splitted)
            {
                if (Regex.IsMatch(s, @"^\(\d+\)$"))
                {
                    int charCode;
                    if (!int.TryParse(s.Substring(1, s.Length - 2), out charCode))
                        throw new Exception("invalid format for encoded filename " + fileName);
                    char ch = Convert.ToChar(charCode);
                    res += ch;
                }
                else res += s;
            }
            return res;
        }

        public static bool DetectSpecialCharacters(string fileName)
        {
            string[] splitted = Regex.Split(fileName, @"([^\w_])");
            foreach (var s in splitted)
            {
                // found special character?
                if (Regex.IsMatch(s, @"^[^\w_]$") && s!="(" && s!=")")
                {
                    return true;
                }
            }
            return false;
        }

        public static string Rot13(string text, int offset = 13)
        {
            string res = "";
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                // Shifts each upper- or lower-case letter by offset modulo 26, counted from 'A' or
                // 'a', and copies other characters. "Abc" gives "Nop", and applying the default
                // offset twice restores the text.
                if (Char.IsUpper(ch)) res += (char)((ch - 'A' + offset) % 26 + 'A');
                else if (Char.IsLower(ch)) res += (char)((ch - 'a' + offset) % 26 + 'a');
                else res += text[i];
            }
            return res;
        }

        /// <summary>
        /// An empty mask accepts everything. Otherwise a case-insensitive substring hit is enough,
        /// and only if that fails is the mask turned into an anchored regex in which '.' is
        /// literal, '*' matches any run and '?' matches one character.
        /// </summary>
        private static bool FileFitMask(string fileName, string fileMask)
        {
            // no filter, accept all
            if (string.IsNullOrEmpty(fileMask)) return true;
            // enough to contain the mask string
            if (fileName.ToLower().Contains(fileMask.ToLower())) return true;

            // good old cpp times...
            var pattern = "^" + fileMask
                .Replace(".", "[.]")
                .Replace("*", ".*")
                .Replace("?", ".")
            + "$";
            // For "*.png" against "icon.PNG" the substring test fails, and the pattern ^.*[.]png$
            // matches because of IgnoreCase.
            var regex = new Regex(pattern, RegexOptions.IgnoreCase);

            return regex.IsMatch(fileName);
        }

        public static readonly char[] SplitFileMaskSeparator = new char[] { ';' };

        /// <summary>
        /// Masks are separated by ';' with empty entries dropped, and any single match is enough.
        /// An empty or all-';' list yields no masks and so returns false, unlike FileFitMask, where
        /// an empty mask matches.
        /// </summary>
        public static bool FileFitMasks(string fileName, string fileMasks)
        {
            foreach (string mask in fileMasks.Split(SplitFileMaskSeparator, StringSplitOptions.RemoveEmptyEntries))
            {
                if (FileFitMask(fileName, mask))
                    return true;
            }
            return false;
        }

        public static string PathCombine(string path1, string path2)
        {
            // if path2 is a rooted path, remove all leading directory separator characters.
            if (Path.IsPathRooted(path2))
            {
                // Path.Combine returns path2 alone when path2 is rooted, so leading separators are
                // trimmed first: ("root", "/sub") combines as ("root", "sub"). A drive-qualified
                // path2 keeps its root and still replaces path1.
                path2 = path2.TrimStart(Path.DirectorySeparatorChar);
                path2 = path2.TrimStart(Path.AltDirectorySeparatorChar);
            }
            return Path.Combine(path1, path2);

        }
        public static string UrlCombine(string path1, string path2)
        {
            // Trims separators at the join on both sides so exactly one '/' sits between the
            // parts: "base/" and "/img.png" give "base/img.png".
            path1 = path1.TrimEnd(Path.DirectorySeparatorChar);
            path1 = path1.TrimEnd(Path.AltDirectorySeparatorChar);
            path2 = path2.TrimStart(Path.DirectorySeparatorChar);
            path2 = path2.TrimStart(Path.AltDirectorySeparatorChar);
            return path1 + "/" + path2;
        }

        public static string SanifyPath(string path)
        {
            // Turns alternate separators into the platform's primary one; where both are '/', the
            // path comes back unchanged.
            return path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        }

        public static string SanifyUrl(string path)
        {
            // All separators become '/'. On platforms where neither separator is a backslash,
            // backslashes stay in place.
            path = path.Replace(Path.AltDirectorySeparatorChar, '/');
            return path.Replace(Path.DirectorySeparatorChar, '/');
        }

        public static string GetPositionedPath(string path, FolderPosition pos)
        {
            // RelativeToProject and any other value return the path unchanged; RelativeToAssets
            // prepends the relative "Assets" folder.
            switch (pos)
            {
                case FolderPosition.RelativeToAssets: path = Path.Combine("Assets", path); break;
                case FolderPosition.RelativeToDesktop: path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), path); break;
                // do nothing is a simple relative path respect the project
                case FolderPosition.RelativeToProject: break;
                default:
                    break;
            }
            return path;
        }

        static readonly char[] pathSeparators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

        public static string[] GetSplitFolders(string path, bool hasFileName = true)
        {
            // With hasFileName the last component is dropped first: "Assets/Art/icon.png" gives
            // ["Assets", "Art"], and a bare "icon.png" gives an empty array.
            if (hasFileName)
                path = Path.GetDirectoryName(path);

            return path.Split(pathSeparators, System.StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Splits the same way as GetSplitFolders but as an iterator, so the path is only read once
        /// enumeration starts.
        /// </summary>
        public static IEnumerable<string> EnumerateSplitFolders(string path, bool hasFileName = true)
        {
            if (hasFileName)
                path = Path.GetDirectoryName(path);

            var parts = path.Split(pathSeparators, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (var part in parts)
            {
                yield return part;
            }
        }

        public static string GetTailFolder(string path, bool hasFileName = true)
        {
            var frags = GetSplitFolders(path, hasFileName);
            int fragsLen = frags.Length;
            if (fragsLen > 0)
                return frags[fragsLen - 1];
            return "";
        }

        /// <summary>
        /// Enumerate all folder in the path to find out if it contains a given folder
        /// (if the file name is contained too it is ignored)
        /// </summary>
        public static bool PathIncludeFolder(string path, string folder, bool ignoreCase = true)
        {
            // Uses the default hasFileName, so the last component is always treated as a file name
            // and never compared: ("a/b/c", "c") is false.
            foreach (var part in EnumerateSplitFolders(path))
            {
                if (ignoreCase)
                {
                    if (part.ToLower() == folder.ToLower())
                        return true;
                }
                else
                {
                    if (part == folder)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Enumerate all folder in the path to find out if it contains a given folder
        /// (if the file name is contained too it is ignored)
        /// </summary>
        public static bool PathIsUnderFolder(string path, string folder, bool ignoreCase = true)
        {
            path = SanifyPath(path);
            folder = SanifyPath(folder);

            // Rebuilds the path one folder at a time from its root and compares each prefix with
            // folder. For "C:\Proj\Assets\a.png" and "C:\Proj", the prefix "C:\Proj" matches.
            // Folder must be written without a trailing separator to equal any prefix.
            var str = Path.GetPathRoot(path);
            foreach (var part in EnumerateSplitFolders(path.Substring(str.Length)))
            {
                str = PathCombine(str, part);

                if (ignoreCase)
                {
                    if (str.ToLower() == folder.ToLower())
                        return true;
                }
                else
                {
                    if (str == folder)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Starts the OS shell on the folder path, with separators normalized and any trailing one
        /// removed.
        /// </summary>
        public static void OpenFolderInExplorer(string path)
        {
            // removes trailing backslash needed for windows open explorer command
            System.Diagnostics.Process.Start(SanifyPath(path).TrimEnd(Path.DirectorySeparatorChar));
        }

        public static List<string> GetFilesInDirectory(string path, string fileFilter, bool recurseSubfolders = false)
        {
            List<string> fileNames = new List<string>();

            // A missing folder is logged and yields an empty list, not an exception.
            if (Directory.Exists(path))
            {
                // the compoound filename:pattern is not supported manually managed by this code
                foreach (string pattern in fileFilter.Split(';'))
                {
                    // Each ';'-separated pattern is searched separately, so a file that matches
                    // two patterns is listed twice.
                    string[] filesInMetaDir = Directory.GetFiles(path, pattern, recurseSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
                    // Path.GetExtension returns ".DS_Store" for a file with exactly that name,
                    // which is why the extension filter below catches it.
                    fileNames.AddRange(filesInMetaDir);
                }

                // remove temp files on apple file system
                fileNames.RemoveAll((string x) => { return Path.GetExtension(x) == ".DS_Store"; });
                // remove unity automatic meta files
                fileNames.RemoveAll((string x) => { return Path.GetExtension(x) == ".meta"; });

            }
            else
            {
                UnityEngine.Debug.LogError("called GetFilesInDirectory for the not existing folder: " + path);
            }

            return fileNames;
        }

        public static List<string> GetFoldersInDirectory(string path, string fileFilter, bool recurseSubfolders = false)
        {
            List<string> fileNames = new List<string>();

            if (Directory.Exists(path))
            {
                // the compoound filename:pattern is not supported manually managed by this code
                foreach (string pattern in fileFilter.Split(';'))
                {
                    // Handles patterns the same way as GetFilesInDirectory, applied to
                    // directories; the filters below drop folders whose names end in ".meta" or
                    // ".DS_Store".
                    string[] filesInMetaDir = Directory.GetDirectories(path, pattern, recurseSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
                    fileNames.AddRange(filesInMetaDir);
                }

                // remove temp files on apple file system
                fileNames.RemoveAll((string x) => { return Path.GetExtension(x) == ".DS_Store"; });
                // remove unity automatic meta files
                fileNames.RemoveAll((string x) => { return Path.GetExtension(x) == ".meta"; });

            }
            else
            {
                Debug.LogError("called GetFoldersInDirectory for the not existing folder: " + path);
            }

            return fileNames;
        }

        public static bool IsLeafFolder(string path)
        {
            if (Directory.Exists(path))
            {
                // Only subdirectories count, so a folder holding files but no subfolders is a
                // leaf. A missing folder logs an error and returns false.
                return Directory.GetDirectories(path).Length == 0;
            }
            else
            {
                Debug.LogError("called IsLeafFolder for the not existing folder: " + path);
                return false;
            }
        }


        public static IEnumerable<char> GetEnglishUpperAlphabet()
        {
            for (char c = 'A'; c <= 'Z'; ++c)
                yield return c;
        }

        public static IEnumerable<char> GetEnglishLowerAlphabet()
        {
            for (char c = 'a'; c <= 'z'; ++c)
                yield return c;
        }

        public static string EncloseInQuote(string text)
        {
            return "\"" + text + "\"";
        }

        public static string EscapeSpecialCharacters(string str)
        {
            str = str.Replace("\n", "\\n");
            str = str.Replace("\t", "\\t");
            return str;
        }

        public static string UnescapeSpecialCharacters(string str)
        {
            // Inverts EscapeSpecialCharacters only for text that held no backslash-n or
            // backslash-t sequences before escaping.
            str = str.Replace("\\n", "\n");
            str = str.Replace("\\t", "\t");
            return str;
        }
    }
}
