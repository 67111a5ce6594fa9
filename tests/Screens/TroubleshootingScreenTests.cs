using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalvatro;
using FrameS;
using Host;
using Host.Scenes;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Screens
{
    public class TroubleshootingScreenTests : Content.ContentTest
    {
        /// <summary>
        /// The escaped tab in the last title splits it into two solutions, "Call service" and
        /// "Check the fuse".
        /// </summary>
        const string Tree = "{\"title\":\"Does it start?\",\"answers\":[" +
            "{\"title\":\"Yes\",\"nextNode\":{\"nodeType\":1,\"title\":\"Working\",\"answers\":[]}}," +
            "{\"title\":\"No\",\"nextNode\":{\"title\":\"Is it plugged in?\",\"answers\":[" +
                "{\"title\":\"Yes\",\"nextNode\":{\"nodeType\":1,\"title\":\"Call service\\tCheck the fuse\",\"answers\":[]}}]}}]}";

        static string Question => GameObject.Find("QuestionText").GetComponent<TMP_Text>().text;
        static AnswerButton[] Answers => Object.FindObjectsOfType<AnswerButton>();
        /// <summary>
        /// Single throws unless exactly one answer has the title.
        /// </summary>
        static void Answer(string title) => UserInput.Click(Answers.Single(a => a.answerLabel.text == title).gameObject);

        [Fact]
        public void TheScreenWalksATreeToASolutionAndBack()
        {
            StatusHolder.instance.selectedModel = new ModelData("pump", new List<ProcedureInfo>());
            // The developer's debug switch and tree file, from which the manager starts the session.
            Action<Scene, LoadSceneMode> debug = (_, _) => Ui.Set(Ui.Set(Object.FindObjectOfType<TroubleshootingManager>(), "isDebug", true), "testJSON", new TextAsset(Tree));
            SceneManager.sceneLoaded += debug;
            Program.RegisterScenes();
            SceneManager.LoadScene(TroubleshootingScene.Name);
            Until(() => Answers.Length == 2);
            SceneManager.sceneLoaded -= debug;
            Assert.Equal(("pump", "Does it start?"), (GameObject.Find("MachineName").GetComponent<TMP_Text>().text, Question));

            Answer("No");
            Until(() => Answers.Length == 1);
            Assert.Equal("Is it plugged in?", Question);
            Answer("Yes");
            // The two solutions are sorted by text, since FindObjectsOfType gives no fixed order.
            Until(() => Object.FindObjectsOfType<Solution>().Length == 2);
            Assert.Equal(new[] { "Call service", "Check the fuse" }, Object.FindObjectsOfType<Solution>().Select(s => s.text.text).OrderBy(t => t));
            Assert.Null(GameObject.Find("Question"));

            // The first number leads back to the root question. The second number and the
            // solutions are gone afterwards.
            UserInput.Click(GameObject.Find("Number_1"));
            Until(() => Answers.Length == 2 && GameObject.Find("Number_2") == null);
            Assert.Equal("Does it start?", Question);
            Assert.Null(GameObject.Find("Solution"));

            Click("HomeButton");
            Until(() => SceneManager.GetActiveScene().name == HomeScene.Name);
        }

        /// <summary>A user whose customer name holds the code's customer picks a PDF manual instead, which the home
        /// scene's PDF viewer page opens.</summary>
        [Fact]
        public void ACustomerWithManualsPicksAPdfThatTheViewerPageOpens()
        {
            File.WriteAllText(Path.Combine(data, "users.json"), "[{\"user\":\"ann\",\"password\":\"secret\",\"company\":\"lanveto service\",\"client_id\":1,\"key\":\"ann\",\"expiry\":\"2030-12-31\",\"key_access\":\"editor\",\"max_models\":10}]");
            UserManager.instance.loggedUser.sessionExpireTime = 0; // a new session, with the user's company
            Assert.True(Run(new LoginRequest("ann", "secret")).success);
            // The two page objects give the page count of 2 asserted below.
            File.WriteAllText("manual.pdf", "%PDF-1.4 << /Type /Page >> << /Type /Page >>"); // the file browser's pick, in the working folder
            SceneManager.LoadScene(HomeScene.Name);
            Click("Troubleshooting");
            Until(() => GameObject.Find("PdfViewerSelection") != null);
            Assert.Equal(2, Object.FindObjectOfType<Paroxe.PdfRenderer.PDFViewer>().Document.GetPageCount());
            Click("ClosePdf");
            // Closing the viewer brings back the home screen with its Troubleshooting button.
            Assert.NotNull(GameObject.Find("Troubleshooting"));
        }
    }
}
