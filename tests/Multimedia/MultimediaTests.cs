using System;
using System.IO;
using System.Linq;
using Dalvatro;
using Dorlenia;
using Host;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Multimedia
{
    /// <summary>The media library of the 2D editor scene, opened as the step inspector opens it.</summary>
    public class MultimediaTests : Content.ContentTest
    {

        /// <summary>The editor scene with the browser open; what it selects is what the editor's step would take.</summary>
        static MultimediaBrowser OpenBrowser(Action<string> onSelected = null)
        {
            // The scene load only takes effect on the next frame, so the browser's single instance
            // can be looked up only after this frame.
            SceneManager.LoadScene(Host.Scenes.Editor2DScene.Name);
            EngineLoop.Frame();
            var browser = SingleAccessPoint<MultimediaBrowser>.instance;
            // The callback is wrapped so that calling with no callback is allowed; a selection
            // then does nothing.
            browser.onSelected = name => onSelected?.Invoke(name);
            browser.Open();
            return browser;
        }

        static MultimediaElem[] Rows() => UnityEngine.Object.FindObjectsOfType<MultimediaElem>();
        static string Name(MultimediaElem row) => row.transform.Find("Name").GetComponent<TMPro.TMP_Text>().text;

        [Fact]
        public void AnUploadedMediaIsListedDownloadedBackDecryptedAndSelected()
        {
            byte[] clip = Convert.FromHexString("000000246D6F6F760000001C6D766864000000000000000000000000000003E8000001F4");
            string picked = Path.Combine(WorkDir, "My Clip.MP4");
            File.WriteAllBytes(picked, clip);
            string selected = null;
            var browser = OpenBrowser(name => selected = name);
            FileBrowser.NextPick = picked;
            UserInput.Click(GameObject.Find("UploadMedia"));
            // The picked "My Clip.MP4" is expected back as "My-Clip.mp4": the space becomes a
            // hyphen and the extension is lower-cased.
            Until(() => selected == "My-Clip.mp4");
            Assert.Equal(clip, File.ReadAllBytes(Path.Combine(data, "shared", "My-Clip.mp4")));
            string local = Path.Combine(Configuration.instance.sharedPath, "My-Clip.mp4"), decrypted = Path.Combine(Configuration.instance.tempSharedPath, "My-Clip.mp4");
            Assert.NotEqual(clip, File.ReadAllBytes(local)); // kept encrypted, shown from the decrypted copy
            Assert.Equal(clip, File.ReadAllBytes(decrypted));

            // With both local copies gone, the browser can list the file only from the server, so
            // its row must show the download button.
            File.Delete(local);
            File.Delete(decrypted);
            selected = null;
            browser.Open();
            // There is one row because the server holds one file.
            Until(() => Rows().Length == 1 && Rows()[0].transform.Find("Download").gameObject.activeSelf); // to download
            Assert.Equal("My-Clip.mp4", Name(Rows()[0]));
            UserInput.Click(Rows()[0].gameObject);
            Until(() => Dorlenia.UI.PopupManager.mainPopup.buttonYes.activeInHierarchy);
            UserInput.Click(Dorlenia.UI.PopupManager.mainPopup.buttonYes);
            Until(() => selected == "My-Clip.mp4");
            Assert.Equal(clip, File.ReadAllBytes(decrypted));
        }

        /// <summary>
        /// Names are sorted ordinally because the order in which rows are found is not fixed.
        /// Ordinal order puts upper case first: "Pump.png" ('P' is 0x50) comes before
        /// "pump-run.mp4" ('p' is 0x70).
        /// </summary>
        static string[] Names() => Rows().Select(Name).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        static MultimediaFilter ClickFilter(MultimediaType type)
        {
            MultimediaFilter filter = UnityEngine.Object.FindObjectsOfType<MultimediaFilter>().Single(f => f.multimediaType == type);
            UserInput.Click(filter.gameObject);
            return filter;
        }

        /// <summary>Offline the shared folder is listed; images and videos show (a PDF or an unknown type never), and the
        /// search (any case) and the one type chosen narrow them.</summary>
        [Fact]
        public void OfflineTheLocalMediaAreListedAndFilteredBySearchAndType()
        {
            Directory.CreateDirectory(Configuration.instance.sharedPath);
            foreach (string name in new[] { "Pump.png", "pump-run.mp4", "valve.JPG", "manual.pdf", "notes.txt" })
                File.WriteAllText(Path.Combine(Configuration.instance.sharedPath, name), name);
            FrameS.UserManager.instance.offlineMode = true;
            OpenBrowser();
            Until(() => Names().SequenceEqual(new[] { "Pump.png", "pump-run.mp4", "valve.JPG" }));

            UserInput.Type(GameObject.Find("MultimediaSearch"), "PUMP");
            Until(() => Names().SequenceEqual(new[] { "Pump.png", "pump-run.mp4" }));
            ClickFilter(MultimediaType.VIDEO);
            Until(() => Names().SequenceEqual(new[] { "pump-run.mp4" }));
            // Clicking the type already chosen keeps it chosen and does not clear the filter.
            Assert.True(ClickFilter(MultimediaType.VIDEO).GetToggle()); // already chosen: stays
            ClickFilter(MultimediaType.IMAGE);
            Until(() => Names().SequenceEqual(new[] { "Pump.png" }));
            UserInput.Click(GameObject.Find("ClearSearch"));
            Until(() => Names().Length == 3);
        }

        /// <summary>A file of the size limit or more is refused before anything is sent.</summary>
        [Fact]
        public void AFileOfTheSizeLimitIsNotUploaded()
        {
            string picked = Path.Combine(WorkDir, "big.mp4");
            // The file is exactly 2,000,000,000 bytes, the length at which refusal is expected.
            // Only the length is checked, so its contents do not matter.
            using (FileStream file = File.Create(picked)) file.SetLength(2000000000L); // sparse: no disk used
            OpenBrowser();
            FileBrowser.NextPick = picked;
            UserInput.Click(GameObject.Find("UploadMedia"));
            Until(() => GameObject.Find("Message")?.GetComponent<TMPro.TMP_Text>().text == "The file must be smaller than 2 GB.");
            // Nothing of the refused file may reach the server's shared folder.
            Assert.False(File.Exists(Path.Combine(data, "shared", "big.mp4")));
        }
    }
}
