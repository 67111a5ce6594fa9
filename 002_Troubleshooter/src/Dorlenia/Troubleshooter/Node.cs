/*
 * Serializable troubleshooting tree in which each node has a title and answers, and each answer
 * links to the node it leads to.
 */
using UnityEngine;

namespace Dorlenia.Troubleshooter
{
    [System.Serializable]
    public class Answer
    {
        public string title;
        public Node nextNode = null;
    }

    [System.Serializable]
    public class Node
    {
        public string id;
        public NodeType nodeType = NodeType.QUESTION;
        public string title;
        public Answer[] answers = null;
    }
}
