/*
 * Shows one chat message as a scroller cell, displaying either the question container or the
 * answer container. A separate instance also works as a measuring cell, whose preferred text
 * height gives each row's size.
 */
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine;

namespace Dalvatro
{
    public class MessageElem : EnhancedScrollerCellView
    {
        [SerializeField]
        private GameObject questionContainer;
        [SerializeField]
        private TMP_Text questionText;
        [SerializeField]
        private GameObject answerContainer;
        [SerializeField]
        private TMP_Text answerText;
        
        // the data for this cellview
        private MessageData messageData;

        /// <summary>
        /// -100 means the padding has not been measured yet, and CalculateSize replaces it on first
        /// use.
        /// </summary>
        private float cellOffset = -100;

        public void Init(MessageData messageData)
        {
            this.messageData = messageData;
            RefreshCellView();
        }

        // refresh the views
        public override void RefreshCellView()
        {
            base.RefreshCellView();
            
            // Only one text holds the message and the other is blanked, so a recycled cell shows
            // no leftover text.
            if (messageData.isQuestion)
            {
                questionText.text = messageData.message;
                answerText.text = "";
            }
            else
            {
                answerText.text = messageData.message;
                questionText.text = "";
            }
            
            
            questionContainer.SetActive(messageData.isQuestion);
            answerContainer.SetActive(!messageData.isQuestion);
        }


        public float CalculateSize(MessageData data)
        {
            // Padding is the cell's height minus the question text's preferred height, measured
            // once. Example: a cell 120 high whose text prefers 40 gives 80, so a message whose
            // text prefers 200 gets a row of 280.
            if (cellOffset <= -100)
            {
                cellOffset = GetComponent<RectTransform>().sizeDelta.y - questionText.GetPreferredValues().y;
            }
            
            // Containers are switched before measuring, and each call overwrites this cell's text
            // and visibility.
            questionContainer.SetActive(data.isQuestion);
            answerContainer.SetActive(!data.isQuestion);

            var textComponent = GetText(data);
            textComponent.text = data.message;
            
            return cellOffset + textComponent.GetPreferredValues().y;
        }

        private TMP_Text GetText(MessageData data)
        {
            // Null data falls back to the question text.
            if (data == null)
            {
                return questionText;
            }

            if (!data.isQuestion)
            {
                return answerText;
            }

            return questionText;
        }
    }
}
