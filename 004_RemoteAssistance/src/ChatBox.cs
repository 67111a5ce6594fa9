/*
 * Shows chat entries in a scrolling list in one of two modes, chosen by useEnhanced. Every entry
 * is stored as a ChatMessageModel in messages. In enhanced mode the EnhancedScroller pulls the
 * count, row heights and cell views through the delegate methods, and RefreshView reloads it and
 * jumps to the newest entry. Otherwise each entry instantiates the prefab under the ScrollRect
 * content and scrolls to the bottom one frame later. Row heights are measured by filling a
 * separate in-scene ChatMessage and asking for its size.
 */
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using System.Collections;
using System.Collections.Generic;

namespace RemoteAssistance
{
    public class ChatBox : MonoBehaviour, IEnhancedScrollerDelegate
    {
        [SerializeField]
        protected UnityEngine.UI.ScrollRect unityScroller;
        [SerializeField]
        protected EnhancedScroller enhancedScroller;
        [SerializeField]
        protected ChatMessage messagePrefab;
        [SerializeField]
        protected ChatMessage messageInSceneForCalculateHeight;
        [SerializeField]
        private bool useEnhanced = true;

        /// <summary>
        /// This is the data source for the scroller. Entries are only appended, so a scroller
        /// dataIndex maps directly to a list index. Plain mode also fills this list.
        /// </summary>
        protected List<ChatMessageModel> messages = new List<ChatMessageModel>();

        public virtual void AddTextEntry(string text)
        {
            var message = new ChatMessageModel { text = text };
            messages.Add(message);
            
            if(useEnhanced)
                RefreshView();
            else
                AddElement(message);
        }

        public virtual void AddFileEntry(string text, System.Action onClick)
        {
            var message = new ChatMessageModel { text = text, onClick = onClick };
            messages.Add(message);

            if (useEnhanced)
                RefreshView();
            else
                AddElement(message);
        }

        protected virtual void AddElement(ChatMessageModel message)
        {
            var chatMessage = Instantiate<ChatMessage>(messagePrefab, unityScroller.content);
            chatMessage.Init(message.text, message.onClick);
            StartCoroutine(UpdateScrollRect());
        }

        protected virtual IEnumerator UpdateScrollRect()
        {
            // Waiting one frame lets the layout take in the new child before the position is set.
            // A value of 0 is the bottom of a vertical ScrollRect.
            yield return null;
            unityScroller.verticalNormalizedPosition = 0f;
        }

        protected virtual void RefreshView()
        {
            enhancedScroller.ReloadData();

            // With an empty list lastindex is -1 and the jump is skipped. With three messages it
            // jumps to index 2.
            int lastindex = messages.Count - 1;
            if(lastindex != -1)
            //Needed, as in some cases the layout group was not updated fast enough, which caused the visual question mark bug
            enhancedScroller.JumpToDataIndex(lastindex, tweenType: EnhancedScroller.TweenType.immediate);
        }

        /// <summary>
        /// The delegate has to be set before the scroller asks for any cells.
        /// </summary>
        protected virtual void Awake() => enhancedScroller.Delegate = this;

        #region IEnhancedScrollerDelegate
        public virtual int GetNumberOfCells(EnhancedScroller scroller) => messages.Count;

        public virtual float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            var message = messages[dataIndex];
            // The single measuring instance is overwritten for every row. Passing onClick applies
            // the file styling, so the measured height matches the cell that is shown.
            messageInSceneForCalculateHeight.Init(message.text, message.onClick);
            return messageInSceneForCalculateHeight.CalculateSize();
        }

        public virtual EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            var message = messages[dataIndex];
            // The returned cell may be a recycled one, so Init resets its text, click action and
            // style, and the scale is set back to one.
            ChatMessage chatMessage = scroller.GetCellView(messagePrefab) as ChatMessage;
            chatMessage.transform.localScale = Vector3.one;
            chatMessage.Init(message.text, message.onClick);
            return chatMessage;
        }
        #endregion
    }

    public class ChatMessageModel
    {
        public string text;
        /// <summary>
        /// Set for a file entry: opens the file.
        /// </summary>
        public System.Action onClick;
    }
}
