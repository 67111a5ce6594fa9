using System.IO;
using System.Linq;
using Dorlenia;
using Dorlenia.HTTP;
using Dorlenia.Lib3D;
using UnityEngine;
using Xunit;

namespace Tests.Library
{
    public class LibraryTests : EngineTest
    {
        /// <summary>
        /// Starts the job, then runs engine frames until it completes, with the limit of 20 passed
        /// to RunUntil.
        /// </summary>
        static void RunToEnd(BaseCoroutine job)
        {
            job.Run();
            EngineLoop.RunUntil(() => job.completed, 20);
        }

        [Fact]
        public void FolderZipsAndUnzipsBack()
        {
            Directory.CreateDirectory("src/sub");
            File.WriteAllText("src/a.txt", "first");
            // The cast wraps every 256, so for example i = 4999 writes 135.
            File.WriteAllBytes("src/sub/b.bin", Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray());

            var zip = new ZipFolderThread("out.zip", "src", 5, "pw");
            RunToEnd(zip);
            // The archive can only be opened with the password it was zipped with.
            var unzip = new UnzipFolderThread("dest", "out.zip", "pw");
            RunToEnd(unzip);

            // The error messages of both jobs are joined in case of failure.
            Assert.True(zip.success && unzip.success, zip.errorMsg + unzip.errorMsg);
            Assert.Equal("first", File.ReadAllText("dest/a.txt"));
            Assert.Equal(File.ReadAllBytes("src/sub/b.bin"), File.ReadAllBytes("dest/sub/b.bin"));
        }

        [Fact]
        public void FileHeaderIsEncryptedAndDecryptedBack()
        {
            // The shipped all-zero DES key is a placeholder that .NET rejects as weak; the caller sets one.
            EncryptionUtility.SetDESEncryptionkeys(new byte[] { 1, 35, 69, 103, 137, 171, 205, 239 }, new byte[] { 18, 52, 86, 120, 144, 171, 205, 239 });
            // The cast wraps, so i = 37 gives 259 → 3. With 10000 bytes the file has both an
            // encrypted head and a plain tail.
            byte[] plain = Enumerable.Range(0, 10000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes("plain.bin", plain);

            RunToEnd(new EncryptFileThread("plain.bin", "enc/plain.bin"));
            byte[] encrypted = File.ReadAllBytes("enc/plain.bin");
            // The head's length is read from the first four bytes rather than assumed to be 4096.
            int headerLength = System.BitConverter.ToInt32(encrypted, 0);
            // [length][encrypted first 4096 bytes] then the rest as it was
            Assert.NotEqual(plain.Take(16), encrypted.Skip(4).Take(16));
            Assert.Equal(plain.Skip(4096), encrypted.Skip(4 + headerLength));

            RunToEnd(new DecryptFileThread("enc/plain.bin", "dec/plain.bin"));
            Assert.Equal(plain, File.ReadAllBytes("dec/plain.bin"));
        }

        [Fact]
        public void MaterialFileIsWrittenAndReadBack()
        {
            var texture = new Texture2D(4, 4);
            texture.SetPixels(Enumerable.Repeat(new Color(1f, 0.5f, 0f, 1f), 16).ToArray());
            texture.Apply();
            var material = new Material(Shader.Find("Standard")) { name = "Oak" };
            material.SetColor("_Color", Color.red);
            material.SetTexture("_MainTex", texture);
            string path = "MatCustom/Oak" + DorleniaMaterialFormat.extension;

            var serializer = new DorleniaMaterialFormat.SerializeCoroutine(new DorleniaMaterialFormat(material, "Oak", "Wood"));
            var write = new SerialCoroutine();
            write.AddChildCoroutine(serializer);
            // Inside the serial parent, writing starts only after the serializer has produced its
            // bytes.
            write.AddChildCoroutine(new WriteBinaryFileThread(path, serializer));
            RunToEnd(write);

            var read = new ReadBinaryFileThread(path);
            var deserializer = new DorleniaMaterialFormat.DeserializeCoroutine(read);
            var load = new SerialCoroutine();
            load.AddChildCoroutine(read);
            load.AddChildCoroutine(deserializer);
            RunToEnd(load);

            Assert.True(load.success, load.errorMsg);
            DorleniaMaterialFormat loaded = deserializer.GetContent();
            Assert.Equal(("Oak", "Wood"), (loaded.header.displayName, loaded.header.category));
            Assert.Equal(Color.red, loaded.material.GetColor("_Color"));
            Texture2D albedo = (Texture2D)loaded.material.GetTexture("_MainTex");
            Assert.Equal(texture.GetPixel(2, 2), albedo.GetPixel(2, 2));

            // Seven arbitrary bytes must fail with "invalid format" instead of throwing.
            var notMaterial = new DorleniaMaterialFormat.DeserializeCoroutine(new byte[] { 1, 2, 3, 4, 5, 6, 7 });
            RunToEnd(notMaterial);
            Assert.Equal((false, "invalid format"), (notMaterial.success, notMaterial.errorMsg));
        }

        [Fact]
        public void KeyIsTranslatedWithArguments()
        {
            var texts = TextManager.instance;
            // Each row is "KEY;text". "BAD ROW" has no separator and must not stop the valid row
            // from loading.
            texts.languages.Add(new TextManager.LanguageData { languageCode = "xx", assets = new[] { new TextAsset("GREETING;Hello {0}, {1} new\nBAD ROW") } });
            texts.SetLanguage("xx");

            Assert.Equal("Hello Ann, 3 new", "GREETING".Translate("Ann", 3));
            // An unknown key comes back unchanged.
            Assert.Equal("MISSING_KEY", TextManager.Translate("MISSING_KEY"));
        }

        /// <summary>The keys the code formats, with the number of arguments it hands them: a text whose places don't
        /// match would fail to format and show its raw braces.</summary>
        [Fact]
        public void EveryLanguagesFormattedTextsTakeTheCodesArguments()
        {
            var formatted = new (string key, int args)[] { ("DOWNLOAD_NEW_VERSION_QUESTION", 2), ("LICENSE_NEAR_TO_EXPIRATION", 2),
                ("SERVER_ERROR", 1), ("CREDITS", 1), ("RA_FAIL_SENTFILE", 1), ("HOME_TITLE", 1), ("MODELS_FOUND", 1),
                ("PROCEDURES_FOUND", 1), ("DATASHEETS_FOUND", 1), ("PROCEDURE_LIST_IS_OLD", 1), ("ERRORS_OCCURRED", 2),
                ("AND_OTHERS", 1), ("DUPLICATE_SCENE", 1), ("PROCEDURE_UNAVAILABLE", 2), ("PROCEDURE_2D_UNAVAILABLE", 1),
                ("CHECKLIST_UNAVAILABLE", 2), ("CHECKLIST_LANGUAGE_UNAVAILABLE", 2), ("SCENE_PROCEDURE", 1), ("DELETE_PROCEDURE", 1),
                ("UNSUPPORTED_PROC_TYPE", 1), ("CHECKLIST_HTML_DOC_VERSION", 1), ("CHECKLIST_HTML_STEP_PAGE", 1),
                ("CHECKLIST_HTML_SUPERVISOR_SIGNATURE", 1), ("CHECKLIST_HTML_GO_TO_PDF_FILE", 1), ("DATASHEET_START_DATE", 1),
                ("DELETE_STEP", 2), ("MAX_CHAR", 1), ("FILE_LESS_THAN", 1) };
            foreach (string language in TextManager.instance.languages.Select(l => l.languageCode).ToArray())
            {
                TextManager.instance.SetLanguage(language);
                foreach (var (key, args) in formatted)
                {
                    // Markers such as "<0>" and "<1>" turn "{0} of {1}" into "<0> of <1>". A
                    // missing marker or a leftover brace means the text and the code disagree.
                    string text = TextManager.Translate(key, Enumerable.Range(0, args).Select(i => (object)$"<{i}>").ToArray());
                    Assert.True(Enumerable.Range(0, args).All(i => text.Contains($"<{i}>")) && !text.Contains('{'), $"{language} {key}: {text}");
                }
            }
        }

        [Fact]
        public void FailingChildStopsSerialAndParallelUnlessIgnored()
        {
            bool ranAfter = false;
            var serial = new SerialCoroutine();
            // The read fails, so the later child must never run.
            serial.AddChildCoroutine(new ReadBinaryFileThread("missing.bin"));
            serial.AddChildCoroutine(new DelegateCoroutine(() => ranAfter = true));
            RunToEnd(serial);
            Assert.False(serial.success);
            Assert.False(ranAfter);

            var tolerant = new SerialCoroutine { ignoreChildFailure = true };
            // Both flags are needed: the parent ignoring failures and the child allowing its
            // failure to be ignored.
            tolerant.AddChildCoroutine(new ReadBinaryFileThread("missing.bin") { canIgnoreFailureAsChild = true });
            tolerant.AddChildCoroutine(new DelegateCoroutine(() => ranAfter = true));
            RunToEnd(tolerant);
            Assert.True(tolerant.success && ranAfter);

            // This child never completes by itself, so the sibling's failure has to stop it, or
            // the parallel job could not finish.
            var waiting = new WaitForEventCoroutine();
            var parallel = new ParallelCoroutine();
            parallel.AddChildCoroutine(waiting);
            parallel.AddChildCoroutine(new DelegateCoroutine(() => throw new IOException("broken")));
            RunToEnd(parallel);
            Assert.False(parallel.success);
            Assert.Contains("broken", parallel.errorMsg);
            Assert.False(waiting.running);
        }

        /// <summary>A waiting child that fails as it starts (here: one already run) hands its place to the next, each
        /// started once, when the parent ignores failures.</summary>
        [Fact]
        public void ParallelCoroutineUnderItsLimitStartsEachWaitingChildOnce()
        {
            int ran = 0;
            // Running this one before makes its second start fail.
            var spent = new DelegateCoroutine(() => ran++) { canIgnoreFailureAsChild = true };
            RunToEnd(spent);
            // With a limit of 1, children start one at a time. The count of 3 is the run above
            // plus the first and third children; the spent child's failure adds nothing.
            var parallel = new ParallelCoroutine(1) { ignoreChildFailure = true };
            parallel.AddChildCoroutine(new DelegateCoroutine(() => ran++));
            parallel.AddChildCoroutine(spent);
            parallel.AddChildCoroutine(new DelegateCoroutine(() => ran++));
            RunToEnd(parallel);
            Assert.True(parallel.success, parallel.errorMsg);
            Assert.Equal(3, ran);
        }
    }
}
