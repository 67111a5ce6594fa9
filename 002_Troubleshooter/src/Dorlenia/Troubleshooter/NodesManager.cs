/*
 * Keeps the path of visited troubleshooting nodes as a list. Loading JSON clears the list and
 * starts it at the parsed root node. SelectNode appends a node, and GoBackTo trims the list back
 * to an earlier position.
 */
using UnityEngine;

namespace Dorlenia.Troubleshooter
{
    public enum NodeType {
    QUESTION = 0,
    SOLUTION = 1
    }

    public class NodesManager
    {
        [System.Serializable]
        public class QuestionsTree
        {
            public Node node;
        }

        private System.Collections.Generic.List<Node> _nodesHistory = new System.Collections.Generic.List<Node>();

        public void LoadQuestions(string json)
        {
            _nodesHistory.Clear();

            QuestionsTree tree = JsonUtility.FromJson<QuestionsTree>(json);
            SelectNode(tree.node);
        }

        public void SelectNode(Node node)
        {
            _nodesHistory.Add(node);
        }

        public Node GoBackTo(int index)
        {
            // Removes entries from the end down to index+1. With five entries and index 1, entries
            // 4, 3 and 2 are removed and entry 1 is returned.
            for (int i = _nodesHistory.Count - 1; i > index; i--)
            {
                _nodesHistory.RemoveAt(i);
            }

            return _nodesHistory[index];
        }
    }
}
