/*
 * Shows one shared popup with a translated message and a layout chosen by PopupType: alert,
 * choice, multiple, progress, waiting or input. Open clears every control through Reinit and turns
 * on the ones the type needs. It then fades in, and JustOpened marks the popup open, reveals the
 * progress bar and fires justOpenedAction once. Yes, No, Ok and Delete queue their handler onto
 * afterCloseAction and call Close, which fades out. JustClosed then hides the object and runs the
 * queued handler. MinimalPopupInstance is a PopupInstance whose text and input members do nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Dorlenia.UI
{
    /// <summary>
    /// All the text and input overrides are no-ops. getInputFieldValue returns null, and
    /// populatePlaceholder returns this instance unchanged.
    /// </summary>
    public class MinimalPopupInstance : PopupInstance
    {

        protected override void SetText(string message) { }
        protected override void SetTextAlignment(TextAnchor align) { }
        public override PopupInstance populatePlaceholder(string placeholder) { return this; }
        public override string getInputFieldValue() { return null; }
        public override void SetInputFieldValue(string value) { }
        protected override void SetInputFieldVisible(bool visible) { }
        public override void SetInputValueChangedAction(UnityEngine.Events.UnityAction<string> action) { }
        public override void RemoveInputValueChangedAction(UnityEngine.Events.UnityAction<string> action) { }
    }

    [Obsolete("To be removed soon, use PopupManager and PopupInstance instead")]
    public class Popup : SingleAccessPoint<Popup>
    {
        public enum PopupType { alert, choice, progress, waiting, multiple, input };
        /// <summary>
        /// Any status other than CLOSED counts as open, so Close and a repeat Open also act during
        /// a fade.
        /// </summary>
        private enum Status { OPENING, OPEN, CLOSING, CLOSED };

        public delegate void PopupAction();

        public Text text;

        public Button buttonYes;
        public Button buttonNo;
        public Button buttonOk;
        public Button buttonDelete;

        /// <summary>
        /// Used only by the progress and waiting types. Reinit hides it, and JustOpened shows it
        /// once the fade-in ends.
        /// </summary>
        public CircularProgressBar progressBar;

        public InputField inputField;



        public TextAnchor textAlignNormal = TextAnchor.MiddleCenter;
        public TextAnchor textAlignProgress = TextAnchor.MiddleCenter;
        public TextAnchor textAlignInput = TextAnchor.MiddleCenter;




        [SerializeField] private Image solidBackground;

        private Status status = Status.CLOSED;
        private PopupType popupType;
        /// <summary>
        /// Taken in Awake and restored by Reinit, so a color from SetBackgroundColor lasts only
        /// until the next Open.
        /// </summary>
        private Color defaultBackgroundColor;
        private Fader fader;
        private CoroutineInterface autoCloser;
        /// <summary>
        /// Set true only while the auto-closer itself calls Close, so that Close skips
        /// StopAutoCloser for that call.
        /// </summary>
        private bool fromCloser = false;

        public event PopupAction yesAction;
        public event PopupAction noAction;
        public event PopupAction okAction;
        public event PopupAction deleteAction;
        public event PopupAction justOpenedAction;
        public event PopupAction afterCloseAction;

        /// <summary>
        /// afterCloseAction is left out on purpose: Close calls this before FadeOut starts,
        /// and JustClosed still has to run the chosen action.
        /// </summary>
        public void ResetEvents()
        {
            this.noAction = null;
            this.yesAction = null;
            this.okAction = null;
            this.deleteAction = null;
            this.justOpenedAction = null;
        }

        public override void Awake()
        {
            base.Awake();
            // The popup starts hidden, and Open is what shows it.
            this.gameObject.SetActive(false);
            this.fader = this.gameObject.GetComponent<Fader>();
            if (this.fader != null)
            {
                this.fader.panel.interactable = true;
            }

            if (this.solidBackground != null)
            {
                defaultBackgroundColor = solidBackground.color;
            }

        }

        public void Open(string message, PopupType popupType = PopupType.alert, bool immediate = false, bool stoppable = false)
        {
            // Finishes any fade in progress before the controls are set up again.
            if (this.IsOpen() && this.fader != null) this.fader.ForceEndFade();

            // Turns every button, the bar and the input field off, so each case below only enables
            // what its type needs.
            this.Reinit();
            this.popupType = popupType;
            this.SetMessage(message);

            switch (popupType)
            {
                case PopupType.choice:
                    this.text.alignment = this.textAlignNormal;
                    this.buttonYes.gameObject.SetActive(true);
                    this.buttonNo.gameObject.SetActive(true);
                    break;
                case PopupType.multiple:
                    this.text.alignment = this.textAlignNormal;
                    this.buttonYes.gameObject.SetActive(true);
                    this.buttonNo.gameObject.SetActive(true);
                    this.buttonDelete.gameObject.SetActive(true);
                    break;
                case PopupType.progress:
                    // For progress and waiting, a stoppable popup shows the Delete button, whose
                    // handler runs through Delete.
                    if (stoppable) this.buttonDelete.gameObject.SetActive(true);
                    this.text.alignment = this.textAlignProgress;
                    this.progressBar.showText = true;
                    this.progressBar.setPercentage(0f);
                    break;
                case PopupType.waiting:
                    if (stoppable) this.buttonDelete.gameObject.SetActive(true);
                    this.text.alignment = this.textAlignProgress;
                    this.progressBar.showText = false;
                    this.progressBar.periodic = true;
                    this.progressBar.speed = -500f;
                    break;
                case PopupType.input:
                    this.text.alignment = this.textAlignInput;
                    this.inputField.gameObject.SetActive(true);
                    this.buttonOk.gameObject.SetActive(true);
                    // The input type shows no main message. The translated message goes into the
                    // input field's placeholder instead.
                    this.text.text = "";
                    this.populatePlaceholder(TextManager.Translate(message));
                    break;
                default:
                    this.text.alignment = this.textAlignNormal;
                    this.buttonOk.gameObject.SetActive(true);
                    break;

            }


            // Stays OPENING until JustOpened runs, either when the fade ends or straight away.
            this.status = Status.OPENING;
            this.gameObject.SetActive(true);
            if (this.fader != null && !immediate)
            {
                this.fader.fadeEnded += this.JustOpened;
                this.fader.FadeIn();
            }
            else
            {
                // Without a fade, alpha is set to fully visible so the popup does not stay
                // transparent.
                if (this.fader != null) this.fader.SetAlpha(1f);
                this.JustOpened();
            }
        }

        public void Close(bool immediate = false)
        {
            // Closing an already closed popup does nothing.
            if (!this.IsOpen()) return;

            if (!fromCloser)
            {
                StopAutoCloser();
            }
            this.status = Status.CLOSING;
            // Hides and resets the bar here, so nothing keeps drawing it while the popup fades
            // out.
            this.progressBar.gameObject.SetActive(false);
            this.progressBar.setPercentage(0f);
            this.progressBar.showText = false;
            this.progressBar.periodic = true;
            // Button handlers are cleared before JustClosed, which runs the chosen one from
            // afterCloseAction, so handlers added by it are kept.
            this.ResetEvents();
            if (this.fader != null && !immediate)
            {
                this.fader.fadeEnded += this.JustClosed;
                this.fader.FadeOut();
            }
            else
            {
                this.JustClosed();
            }
        }

        public bool IsOpen()
        {
            return this.status != Status.CLOSED;
        }

        /// <summary>
        /// The args are passed to TextManager.Translate along with the message key.
        /// </summary>
        public void SetMessage(string message, params object[] args)
        {
            this.text.text = TextManager.Translate(message, args);
        }

        public void SetBackgroundColor(Color color)
        {
            if (this.solidBackground != null)
            {
                this.solidBackground.color = color;
            }
            else
            {
                Debug.LogWarning("Trying to set popup background color but solidBackground is null");
            }
        }

        /// <summary>
        /// Must be called after Open, because Open sets popupType and its Reinit cancels any
        /// closer. Only alert popups get a timer, and for other types this just cancels a pending
        /// closer.
        /// </summary>
        public void SetAutoClose(float delay)
        {
            StopAutoCloser();
            switch (this.popupType)
            {

                case PopupType.alert:
                    // After delay, closes with fromCloser raised around the call, then lowers the
                    // flag again.
                    autoCloser = new DelegateCoroutine(() => { fromCloser = true; this.Close(); fromCloser = false; }, delay);
                    this.autoCloser.Run();
                    return;
            }

        }

        public void setPercentageProvider(CoroutineInterface percentProvider)
        {
            this.progressBar.setAutoPercentage(percentProvider);
        }
        public void setPercentageProvider(ProgressBar.PercentProvider percentProvider)
        {
            this.progressBar.setAutoPercentage(percentProvider);
        }
        public void updatePercentage(float p)
        {
            this.progressBar.setPercentage(p);
        }
        public void setProgressBarColor(Color c) {
            progressBar.SetFillColor(c);
        }
        public void populatePlaceholder(string placeholder)
        {
            this.inputField.placeholder.GetComponent<Text>().text = placeholder;
        }

        public string getInputFieldValue()
        {
            return this.inputField.text;
        }

        /// <summary>
        /// Also restores the background color and cancels the auto-closer, so nothing from the last
        /// opening carries over.
        /// </summary>
        private void Reinit()
        {
            this.text.text = "";
            this.buttonYes.gameObject.SetActive(false);
            this.buttonNo.gameObject.SetActive(false);
            this.buttonOk.gameObject.SetActive(false);
            this.buttonDelete.gameObject.SetActive(false);
            this.progressBar.gameObject.SetActive(false);
            this.progressBar.Reinit();

            this.inputField.gameObject.SetActive(false);

            if (this.solidBackground != null)
            {
                this.solidBackground.color = defaultBackgroundColor;
            }

            StopAutoCloser();

        }


        private void StopAutoCloser()
        {
            if (autoCloser != null) autoCloser.Stop();
            autoCloser = null;
        }

        private void JustOpened()
        {
            // Once OPEN, the popup can be closed, and a new Open no longer forces the fade to end
            // unless the popup is closed.
            this.status = Status.OPEN;

            switch (this.popupType)
            {
                case PopupType.progress:
                    this.progressBar.gameObject.SetActive(true);
                    break;
                case PopupType.waiting:
                    this.progressBar.gameObject.SetActive(true);
                    break;
            }

            // Cleared after firing, so a handler runs for one opening only.
            if (this.justOpenedAction != null) this.justOpenedAction();
            this.justOpenedAction = null;

        }

        private void JustClosed()
        {
            // Status and visibility are updated before the handler runs, so a handler that checks
            // IsOpen sees false.
            this.status = Status.CLOSED;
            this.gameObject.SetActive(false);
            if (this.afterCloseAction != null) this.afterCloseAction();
            this.afterCloseAction = null;
        }

        public void Yes()
        {
            // The += copies the current yesAction delegate into afterCloseAction before Close
            // clears yesAction. A null yesAction adds nothing, and the popup just closes.
            this.afterCloseAction += this.yesAction;
            this.Close();
        }

        public void No()
        {
            this.afterCloseAction += this.noAction;
            this.Close();
        }

        public void Ok()
        {
            this.afterCloseAction += this.okAction;
            this.Close();
        }
        public void Delete()
        {
            this.afterCloseAction += this.deleteAction;
            this.Close();
        }
    }
}
