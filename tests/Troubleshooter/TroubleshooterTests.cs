using System.IO;
using Dorlenia.Troubleshooter;
using UnityEngine;
using Xunit;

namespace Tests.Troubleshooter
{
    public class TroubleshooterTests : EngineTest
    {
        /// <summary>
        /// Two levels below the root: "Yes" ends at a node with no answers and "No" leads to a
        /// question with one answer. This shape exercises both node types and a three-part id.
        /// </summary>
        const string Tree = "{\"title\":\"Does it start?\",\"answers\":[" +
            "{\"title\":\"Yes\",\"nextNode\":{\"title\":\"Working\",\"answers\":[]}}," +
            "{\"title\":\"No\",\"nextNode\":{\"title\":\"Is it plugged in?\",\"answers\":[" +
                "{\"title\":\"Yes\",\"nextNode\":{\"title\":\"Call service\",\"answers\":[]}}]}}]}";

        [Fact]
        public void GraphNumbersNodesDepthFirstAndExportsTheTree()
        {
            var graph = ScriptableObject.CreateInstance<NodeGraph>();
            graph.rootNode = JsonUtility.FromJson<Node>(Tree);

            // The ids and types are generated before the export, so the written file carries them.
            graph.GenerateNodeIDs();
            graph.GenerateJSON();

            Node no = graph.rootNode.answers[1].nextNode;
            Assert.Equal(("1", NodeType.QUESTION), (graph.rootNode.id, graph.rootNode.nodeType));
            Assert.Equal(("1.1", NodeType.SOLUTION), (graph.rootNode.answers[0].nextNode.id, graph.rootNode.answers[0].nextNode.nodeType));
            Assert.Equal(("1.2", NodeType.QUESTION), (no.id, no.nodeType));
            Assert.Equal(("1.2.1", NodeType.SOLUTION), (no.answers[0].nextNode.id, no.answers[0].nextNode.nodeType));

            // The export must be the only .json file in the data folder, or Single fails.
            string file = Assert.Single(Directory.GetFiles(Application.dataPath, "*.json"));
            Node read = JsonUtility.FromJson<Node>(File.ReadAllText(file));
            Assert.Equal(JsonUtility.ToJson(graph.rootNode), JsonUtility.ToJson(read));
            Assert.Equal("Call service", read.answers[1].nextNode.answers[0].nextNode.title);
        }

        [Fact]
        public void WalkSelectsNodesAndGoesBack()
        {
            var manager = new NodesManager();
            // LoadQuestions reads the tree wrapped under a "node" key.
            manager.LoadQuestions("{\"node\":" + Tree + "}");
            Node root = manager.GoBackTo(0);
            manager.SelectNode(root.answers[1].nextNode);
            manager.SelectNode(root.answers[1].nextNode.answers[0].nextNode);

            Assert.Equal("Is it plugged in?", manager.GoBackTo(1).title);
            Assert.Equal("Does it start?", manager.GoBackTo(0).title);
            // Going back to 0 dropped every later step, so index 1 no longer exists.
            Assert.Throws<System.ArgumentOutOfRangeException>(() => manager.GoBackTo(1));
        }
    }
}
