/*
 * Base component for a reusable popup dialog. In Awake it registers itself with PopupManager under
 * its serialized guid. Each Open resets the widgets, turns on the buttons and progress bar that
 * the requested type needs, and fades in through an optional Fader before the popup counts as
 * OPEN. Handlers are stored per event type and cleared on each Close, except the after-close
 * handler: Yes, No, Ok and Delete put the chosen button's handlers there so they run once the
 * close has finished. Popups can be linked as children; Open, Close, AddEventHandler and most
 * setters repeat on every linked child, while a child's button actions are forwarded to its
 * parent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dorlenia.UI {
    public abstract class PopupInstance : MonoBehaviour {
        [SerializeField, Tooltip("Globally unique identifier for this popup")]
        string GUID = "MainPopup";

        public string guid {
            get { return GUID; }
        }

        [Space]
        public bool isModal = true; // if true the background cannot be interacted with

        /// <summary>
        /// When false, both subclasses' SetTextAlignment return without touching the text, so the
        /// three anchors below are ignored.
        /// </summary>
        public bool overrideTextAlign = true;

        [ConditionalHide("overrideTextAlign", true)]
        public TextAnchor textAlignNormal = TextAnchor.MiddleCenter;

        [ConditionalHide("overrideTextAlign", true)]
        public TextAnchor textAlignProgress = TextAnchor.MiddleCenter;

        [ConditionalHide("overrideTextAlign", true)]
        public TextAnchor textAlignInput = TextAnchor.MiddleCenter;

        [Space]
        public GameObject buttonYes;

        public GameObject buttonNo;
        public GameObject buttonOk;
        public GameObject buttonDelete;

        public bool inputFieldCanBeEmpty = true;

        public bool inputFieldUsesMessageAsPlaceholder = true;

        /// <summary>
        /// Used without a null check by the progress and waiting types and by SetProgress and
        /// setPercentageProvider, so popups used that way need it assigned.
        /// </summary>
        public CircularProgressBar progressBar;

        public Graphic modalBackground;

        [SerializeField] private Image solidBackground;

        public delegate void PopupAction();

        private enum Status {
            OPENING, // from: closed, to: opening
            OPEN, // from: opening, to: open
            CLOSING, // from: open, to: closing
            CLOSED // from: closing, to: closed
        }

        public delegate void StatusDelegate(PopupStatus newStatus);

        /// <summary>
        /// Starts CLOSED. IsOpen treats OPENING and CLOSING as open too, so a popup that is still
        /// fading counts as open.
        /// </summary>
        private Status status = Status.CLOSED;

        /// <summary>
        /// Type from the last Open. JustOpened uses it to decide whether to show the progress bar,
        /// and SetAutoClose uses it to refuse popups that are not alerts.
        /// </summary>
        private PopupManager.PopupType popupType;
        /// <summary>
        /// Color of solidBackground captured in Awake; Reinit restores it on every Open, which
        /// undoes any earlier SetBackgroundColor.
        /// </summary>
        private Color defaultBackgroundColor;

        private Fader fader;

        public event PopupAction yesAction;
        public event PopupAction noAction;
        public event PopupAction okAction;
        public event PopupAction deleteAction;
        public event PopupAction justOpenedAction;
        public event PopupAction afterCloseAction;

        public event StatusDelegate onStatusChange;

        CoroutineInterface autoCloser;
        /// <summary>
        /// True only while the auto-close callback runs Close, so that Close does not stop the very
        /// coroutine that is calling it.
        /// </summary>
        bool fromCloser = false;


        /// <summary>
        /// Leaves afterCloseAction and onStatusChange untouched. Close calls this before fading
        /// out, and Yes, No, Ok and Delete first copy the chosen handlers into afterCloseAction, so
        /// those handlers still run when the close completes.
        /// </summary>
        public void ResetEvents() {
            noAction = null;
            yesAction = null;
            okAction = null;
            deleteAction = null;
            justOpenedAction = null;
        }

        /// <summary>
        /// The same action is also subscribed on each linked child. As a result, an opened or
        /// closed handler added to a parent runs once for the parent and once more for every child
        /// that opens or closes along with it.
        /// </summary>
        public PopupInstance AddEventHandler(PopupManager.PopupEventType eventType, PopupAction action) {
            switch(eventType) {
                case PopupManager.PopupEventType.yes: yesAction += action; break;
                case PopupManager.PopupEventType.no: noAction += action; break;
                case PopupManager.PopupEventType.ok: okAction += action; break;
                case PopupManager.PopupEventType.delete: deleteAction += action; break;
                case PopupManager.PopupEventType.opened: justOpenedAction += action; break;
                case PopupManager.PopupEventType.closed: afterCloseAction += action; break;
                default: Debug.LogError(string.Format("unmanaged event type {0}", eventType)); break;
            }
            foreach(PopupInstance p in childPopups) {
                p.AddEventHandler(eventType, action);
            }
            return this;
        }

        void Awake() {
            // Hides the popup at startup so it appears only through Open. The Fader and the
            // background color are read once here, and registration makes the popup reachable by
            // guid through PopupManager.
            gameObject.SetActive(false);
            fader = gameObject.GetComponent<Fader>();
            if(fader != null) fader.panel.interactable = true;
            if(modalBackground != null) modalBackground.enabled = isModal;
            if(solidBackground != null)
                defaultBackgroundColor = solidBackground.color;
            PopupManager._internal_RegisterPopup(this);
        }

        public PopupInstance Open(PopupManager.PopupType popupType = PopupManager.PopupType.alert, bool immediate = false, bool stoppable = false) {
            return Open("", popupType, immediate, stoppable);
        }

        public PopupInstance Open(string message, PopupManager.PopupType popupType = PopupManager.PopupType.alert, bool immediate = false, bool stoppable = false) {
            // A popup still fading in or out has its fade ended by the fader before the new
            // content is applied.
            if(IsOpen() && fader != null) { // if it's already opening or closing stops it
                fader.ForceEndFade();
            }

            // Reinit hides every button, the progress bar and the input field, and restores the
            // default texts, so each case below only turns on what its own type needs.
            Reinit();
            this.popupType = popupType;
            SetMessage(message);
            switch(popupType) {
                case PopupManager.PopupType.alert:
                    SetTextAlignment(textAlignNormal);
                    buttonOk.gameObject.SetActive(true);
                    break;

                case PopupManager.PopupType.choice:
                    SetTextAlignment(textAlignNormal);
                    buttonYes.gameObject.SetActive(true);
                    buttonNo.gameObject.SetActive(true);
                    break;

                case PopupManager.PopupType.multiple:
                    SetTextAlignment(textAlignNormal);
                    buttonYes.gameObject.SetActive(true);
                    buttonNo.gameObject.SetActive(true);
                    if(buttonDelete != null)
                        buttonDelete.gameObject.SetActive(true);
                    break;

                // Progress starts at 0 with its text shown; the bar itself stays hidden until
                // JustOpened runs after the fade-in.
                case PopupManager.PopupType.progress:
                    if(stoppable && buttonDelete != null)
                        buttonDelete.gameObject.SetActive(true);
                    SetTextAlignment(textAlignProgress);
                    progressBar.showText = true;
                    progressBar.SetProgress(0);
                    break;

                // A periodic bar with no text. Like the progress type, it is activated only in
                // JustOpened.
                case PopupManager.PopupType.waiting:
                    if(stoppable && buttonDelete != null)
                        buttonDelete.gameObject.SetActive(true);
                    SetTextAlignment(textAlignProgress);
                    progressBar.showText = false;
                    progressBar.periodic = true;
                    progressBar.speed = -500;
                    break;

                case PopupManager.PopupType.input:
                    if(stoppable && buttonDelete != null)
                        buttonDelete.gameObject.SetActive(true);
                    SetTextAlignment(textAlignInput);
                    SetInputFieldVisible(true);
                    buttonOk.gameObject.SetActive(true);
                    // The message moves into the placeholder, so the body text that SetMessage
                    // just filled is cleared.
                    if(inputFieldUsesMessageAsPlaceholder) {
                        SetText("");
                        populatePlaceholder(TextManager.Translate(message));
                    }
                    if(inputFieldCanBeEmpty) {
                        RemoveInputValueChangedAction(CheckIfInputFieldEmpty); // this is to ensure it's not duplicated (and won't be) in case it's not called the second time
                    } else { // by default the input field cannot be empty, if you want it to do it just remove the ok button
                        // When empty input is not allowed, OK starts visible only if the field
                        // already holds non-whitespace text, and CheckIfInputFieldEmpty keeps it
                        // in step as the value changes.
                        buttonOk.gameObject.SetActive(!string.IsNullOrWhiteSpace(getInputFieldValue()));
                        SetInputValueChangedAction(CheckIfInputFieldEmpty);
                    }
                    break;

                default:
                    SetTextAlignment(textAlignNormal);
                    buttonOk.gameObject.SetActive(true);
                    break;
            }

            // Status becomes OPENING before activation. It turns OPEN only in JustOpened, which
            // runs after the fade-in through fadeEnded, or at once when immediate is set or there
            // is no Fader.
            status = Status.OPENING;
            gameObject.SetActive(true);
            if(fader != null && !immediate) {
                fader.fadeEnded += JustOpened;
                fader.FadeIn();
            } else {
                if(fader != null) fader.SetAlpha(1);
                JustOpened();
            }

            // Children open after this popup with the same untranslated message, and each child
            // translates it for itself.
            foreach(PopupInstance p in childPopups) {
                p.Open(message, popupType, immediate, stoppable);
            }

            return this;
        }

        public void Close(bool immediate = false) {
            // Children are closed first and unlinked afterwards from a separate list, because
            // UnlinkChildPopup removes entries from childPopups and cannot run inside the foreach
            // over it.
            List<PopupInstance> popupsToUnlink = new List<PopupInstance>();
            foreach(PopupInstance p in childPopups) {
                p.Close(immediate);
                if(p.unlinkOnClose) {
                    popupsToUnlink.Add(p);
                }
            }
            foreach(PopupInstance p in popupsToUnlink) {
                UnlinkChildPopup(p);
            }

            // This return comes after the children are handled, so closing a parent that is
            // already closed still closes its children.
            if(!IsOpen()) return;

            if(!fromCloser) {
                StopAutoCloser();
            }

            // The progress bar is hidden at once rather than fading out with the popup.
            status = Status.CLOSING;
            if(progressBar != null) {
                progressBar.gameObject.SetActive(false);
                progressBar.SetProgress(0);
                progressBar.showText = false;
                progressBar.periodic = true;
            }
            ResetEvents();
            // JustClosed, which deactivates the object and runs afterCloseAction, runs either
            // after the fade-out or right away.
            if(fader != null && !immediate) {
                fader.fadeEnded += JustClosed;
                fader.FadeOut();
            } else {
                JustClosed();
            }
        }

        public bool IsOpen() {
            return status != Status.CLOSED;
        }

        /// <summary>
        /// Collapses the four internal states into two: OPENING, OPEN and CLOSING all report OPEN.
        /// </summary>
        public PopupStatus GetStatus() {
            switch(status) {
                case Status.CLOSED:
                    return PopupStatus.CLOSED;
                default:
                    return PopupStatus.OPEN;
            }
        }

        /// <summary>
        /// Translates through TextManager for this popup, but passes the raw key and args to each
        /// child, which translates them itself.
        /// </summary>
        public PopupInstance SetMessage(string message, params object[] args) {
            SetText(TextManager.Translate(message, args));
            foreach(PopupInstance p in childPopups) {
                p.SetMessage(message, args);
            }
            return this;
        }

        public PopupInstance SetCaption(string message, params object[] args) {
            SetCaptionText(TextManager.Translate(message, args));
            foreach(PopupInstance p in childPopups) {
                p.SetCaption(message, args);
            }
            return this;
        }

        /// <summary>
        /// The base implementation of SetButtonTextImplementation does nothing, so labels change
        /// only in subclasses that override it.
        /// </summary>
        public PopupInstance SetButtonText(PopupManager.PopupEventType buttonType, string text, params object[] args) {
            SetButtonTextImplementation(buttonType, TextManager.Translate(text, args));
            foreach(PopupInstance p in childPopups) {
                p.SetButtonText(buttonType, text, args);
            }
            return this;
        }

        public PopupInstance SetButtonIcon(PopupManager.PopupEventType buttonType, Sprite icon) {
            SetButtonIconImplementation(buttonType, icon);
            foreach(PopupInstance p in childPopups) {
                p.SetButtonIcon(buttonType, icon);
            }
            return this;
        }

        [Obsolete("strange functionality, can be removed in future")]
        public PopupInstance SetBackgroundColor(Color color) {
            if(solidBackground != null) {
                solidBackground.color = color;
            } else {
            	Debug.LogWarning("Trying to set popup background color but solidBackground is null");
            }
            foreach(PopupInstance p in childPopups) {
                p.SetBackgroundColor(color);
            }
            return this;
        }

        /// <summary>
        /// Must be called after Open, because Open's Reinit stops any auto-closer. It refuses every
        /// type except alert, judged by the last Open. Unlike the other setters it is not repeated
        /// on children, although the Close it triggers does close them.
        /// </summary>
        public PopupInstance SetAutoClose(float delay) {
            StopAutoCloser();
            if(popupType != PopupManager.PopupType.alert) {
                Debug.LogWarning("AutoClose not available for popup " + guid + " of type " + popupType);
                return this;
            }
            autoCloser = new DelegateCoroutine(() => {
                fromCloser = true;
                Close();
                fromCloser = false;
            }, delay);
            autoCloser.Run();
            return this;
        }

        /// <summary>
        /// Both overloads hand the provider to the progress bar of this popup and of every child.
        /// </summary>
        public PopupInstance setPercentageProvider(CoroutineInterface percentProvider) {
            progressBar.setAutoPercentage(percentProvider);
            foreach(PopupInstance p in childPopups) {
                p.setPercentageProvider(percentProvider);
            }
            return this;
        }

        public PopupInstance setPercentageProvider(ProgressBar.PercentProvider percentProvider) {
            progressBar.setAutoPercentage(percentProvider);
            foreach(PopupInstance p in childPopups) {
                p.setPercentageProvider(percentProvider);
            }
            return this;
        }

        public PopupInstance SetProgress(float p) {
            progressBar.SetProgress(p);
            foreach(PopupInstance pp in childPopups) {
                pp.SetProgress(p);
            }
            return this;
        }

        /// <summary>
        /// Popups driven by this one. Each child points back through parentPopup, and a popup has
        /// at most one parent, because LinkChildPopup first detaches a child from any earlier
        /// parent.
        /// </summary>
        List<PopupInstance> childPopups = new List<PopupInstance>();
        /// <summary>
        /// Set on the child by LinkChildPopup. When true, the parent's Close unlinks the child
        /// right after closing it.
        /// </summary>
        bool unlinkOnClose = false;
        PopupInstance parentPopup;

        public bool isChild { get { return parentPopup != null; } }

        /// <summary>
        /// A null child is ignored and a duplicate only logs a warning. Example: linking B to A
        /// while B is a child of C first unlinks B from C, then makes A its parent.
        /// </summary>
        public PopupInstance LinkChildPopup(PopupInstance child, bool autoUnlinkOnClose = false) {
            if(child == null) return this;
            if(childPopups.Contains(child)) {
                Debug.LogWarning("Child popup " + child.guid + " already present as a child");
                return this;
            }
            if(child.isChild) {
                Debug.Log("Child popup " + child.guid + " was already child of " + child.parentPopup.guid + ", reassigned as a child of " + guid);
                child.parentPopup.UnlinkChildPopup(child);
            }
            child.unlinkOnClose = autoUnlinkOnClose;
            child.parentPopup = this;
            childPopups.Add(child);
            return this;
        }

        /// <summary>
        /// The guid is checked with PopupExists first, because GetPopup would otherwise fall back
        /// to a different popup and link that one instead.
        /// </summary>
        public PopupInstance LinkChildPopup(string childGuid, bool autoUnlinkOnClose = false) {
            if(PopupManager.PopupExists(childGuid)) {
                LinkChildPopup(PopupManager.GetPopup(childGuid), autoUnlinkOnClose);
            } else {
                Debug.LogError("Popup " + childGuid + " not found");
            }
            return this;
        }

        /// <summary>
        /// Both checks stop a popup from being removed from a parent it does not belong to.
        /// unlinkOnClose keeps its value until the next link overwrites it.
        /// </summary>
        public PopupInstance UnlinkChildPopup(PopupInstance child) {
            if(child == null) return this;
            if(!child.isChild) {
                Debug.LogError("Can't unlink child " + child.guid + " from " + guid + " because it is not a child");
                return this;
            }
            if(child.parentPopup != this) {
                Debug.LogError("Can't unlink child " + child.guid + " from " + guid + " because it is linked to a different popup " + child.parentPopup.guid);
                return this;
            }
			child.parentPopup = null;
            childPopups.Remove(child);
            return this;
        }

        public PopupInstance UnlinkChildPopup(string childGuid) {
            if(PopupManager.PopupExists(childGuid)) {
                UnlinkChildPopup(PopupManager.GetPopup(childGuid));
            } else {
                Debug.LogError("Popup " + childGuid + " not found");
            }
            return this;
        }

        public PopupInstance UnlinkAllChildPopups() {
            // Iterates over a copy, because UnlinkChildPopup removes each child from childPopups.
            foreach(PopupInstance child in new List<PopupInstance>(childPopups)) {
                UnlinkChildPopup(child);
            }
            return this;
        }

        // ---------------- private ---------------------

        void OnDestroy() {
            // Removing the guid from PopupManager lets the name be registered again, and detaching
            // from the parent stops the parent from driving a destroyed object.
            PopupManager._internal_UnregisterPopup(this);
            if(isChild) {
                parentPopup.UnlinkChildPopup(this);
            }
        }

        protected virtual void SetCaptionText(string message) {
        }

        protected virtual void SetButtonTextImplementation(PopupManager.PopupEventType buttonType, string text) {
        }

        protected virtual void SetButtonIconImplementation(PopupManager.PopupEventType buttonType, Sprite icon) {
        }

        /// <summary>
        /// Listener used when the input may not be empty: it hides OK whenever the text is empty or
        /// whitespace.
        /// </summary>
        private void CheckIfInputFieldEmpty(string inputText) {
            buttonOk.gameObject.SetActive(!string.IsNullOrWhiteSpace(inputText));
        }

        /// <summary>
        /// The SetCaption and SetButtonText calls here also reach every linked child. The default
        /// button labels go through TextManager.Translate like any other text.
        /// </summary>
        void Reinit() {
            SetTextAlignment(textAlignNormal);
            SetText("");
            if(buttonYes != null) buttonYes.gameObject.SetActive(false);
            if(buttonNo != null) buttonNo.gameObject.SetActive(false);
            if(buttonOk != null) buttonOk.gameObject.SetActive(false);
            if(buttonDelete != null) buttonDelete.gameObject.SetActive(false);
            if(progressBar != null) {
                progressBar.gameObject.SetActive(false);
                progressBar.Reinit();
            }
            SetInputFieldVisible(false);
            if(solidBackground != null) {
                solidBackground.color = defaultBackgroundColor;
            }
            StopAutoCloser();
            SetCaption("");
            SetButtonText(PopupManager.PopupEventType.yes, "YES");
            SetButtonText(PopupManager.PopupEventType.no, "NO");
            SetButtonText(PopupManager.PopupEventType.ok, "OK");
            SetButtonText(PopupManager.PopupEventType.delete, "CLOSE");
        }

        /// <summary>
        /// Does nothing when no auto-closer is running. Clearing the field lets SetAutoClose start
        /// a fresh one.
        /// </summary>
        protected void StopAutoCloser() {
            if(autoCloser != null)
                autoCloser.Stop();
            autoCloser = null;
        }

        /// <summary>
        /// The progress bar is activated only here, after the fade-in, and only for the progress
        /// and waiting types. justOpenedAction is cleared after it runs, so opened handlers fire
        /// once and must be added again before a later Open.
        /// </summary>
        private void JustOpened() {
            status = Status.OPEN;
            switch(popupType) {
                case PopupManager.PopupType.progress:
                    progressBar.gameObject.SetActive(true);
                    break;
                case PopupManager.PopupType.waiting:
                    progressBar.gameObject.SetActive(true);
                    break;
                default:
                    break;
            }
            if(onStatusChange != null) onStatusChange(PopupStatus.OPEN);
            if(justOpenedAction != null) justOpenedAction();
            justOpenedAction = null;
        }

        /// <summary>
        /// afterCloseAction is copied and cleared before it runs. A handler that reopens a popup
        /// and adds new closed handlers therefore neither loses them nor has them run at once.
        /// </summary>
        private void JustClosed() {
            status = Status.CLOSED;
            gameObject.SetActive(false);
            if(onStatusChange != null) onStatusChange(PopupStatus.CLOSED);
            PopupAction action = afterCloseAction;
            afterCloseAction = null;
            if(action != null) action();
        }

        // -------------- public actions ---------------

        /// <summary>
        /// Closes the popup and trigger the confirmation event (the actions added with AddEventHandler with event type "Yes")
        /// </summary>
        public void Yes() {
            // A child hands the click up its parent chain, so only the root closes and runs its
            // yes handlers; the root's Close then closes the children. The handlers go into
            // afterCloseAction because ResetEvents in Close clears yesAction, and delegates are
            // immutable, so the added copy survives.
            if(isChild) {
                parentPopup.Yes();
            } else {
                afterCloseAction += yesAction;
                Close();
            }
        }

        /// <summary>
        /// Closes the popup and trigger the refusal event (the actions added with AddEventHandler with event type "No")
        /// </summary>
        public void No() {
            // Same flow as Yes, using noAction.
            if(isChild) {
                parentPopup.No();
            } else {
                afterCloseAction += noAction;
                Close();
            }
        }

        /// <summary>
        /// Closes the popup and trigger the "ok" event (the actions added with AddEventHandler with event type "Ok")
        /// </summary>
        public void Ok() {
            // Same flow as Yes, using okAction.
            if(isChild) {
                parentPopup.Ok();
            } else {
                afterCloseAction += okAction;
                Close();
            }
        }

        /// <summary>
        /// Closes the popup and trigger the "delete" event (the actions added with AddEventHandler with event type "Delete")
        /// </summary>
        public void Delete() {
            // Same flow as Yes, using deleteAction.
            if(isChild) {
                parentPopup.Delete();
            } else {
                afterCloseAction += deleteAction;
                Close();
            }
        }

        // ------------- abstract methods -------------------

        protected abstract void SetText(string message);

        protected abstract void SetTextAlignment(TextAnchor align);

        // --------------- others -----------------

        protected abstract void SetInputFieldVisible(bool visible);

        /// <summary>
        /// Populates the input placeholder and returns itself (to allow concatenation of method calls)
        /// </summary>
        public abstract PopupInstance populatePlaceholder(string placeholder);

        /// <summary>
        /// Gets the current value of the input field
        /// </summary>
        public abstract string getInputFieldValue();


        /// <summary>
        /// Sets the value of the input field
        /// </summary>
        public abstract void SetInputFieldValue(string value);

        /// <summary>
        /// Adds an event handler to the "inputValueChangedAction" event
        /// </summary>
        public abstract void SetInputValueChangedAction(UnityAction<string> action);

        /// <summary>
        /// Removes an event handler from the "inputValueChangedAction" event
        /// </summary>
        public abstract void RemoveInputValueChangedAction(UnityAction<string> action);
    }
}
