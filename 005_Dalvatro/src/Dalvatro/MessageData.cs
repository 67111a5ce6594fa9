/*
 * Plain data holder pairing a message text with a flag marking it as a question.
 */
using UnityEngine;

namespace Dalvatro
{
    public class MessageData
    {
        public string message;
        public bool isQuestion;
    }
}
