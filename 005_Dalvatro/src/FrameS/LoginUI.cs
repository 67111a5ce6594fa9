/*
 * Login form with username and password fields and a login button. StartLogin trims both fields
 * and passes them to the controller given to Init. Tab switches focus between the fields and
 * Return or keypad Enter submits, but keys are ignored while any popup or covering panel is open.
 * The selected field is tracked through the fields' select and deselect events, so Tab knows where
 * focus was.
 */
using Dalvatro;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Dorlenia.UI;

namespace FrameS
{
    using Dorlenia;

    public class LoginUI : AbstractLoginUI
    {
        [SerializeField] private TMP_InputField loginUsername = default;
        [SerializeField] private TMP_InputField loginPassword = default;
        [SerializeField] private AbstractButton loginButton = default;

        [SerializeField] protected List<AbstractPanel> coveringPanels = new List<AbstractPanel>();

        private bool userFilled = false;
        private bool passFilled = false;

        /// <summary>
        /// Trimmed copies of the last credentials StartLogin sent.
        /// </summary>
        private string _user;
        private string _pwd;

        private TMP_InputField selectedField;

        #region LOGIN

        public override void StartLogin()
        {
            // Does nothing unless both fields contain text.
            if (string.IsNullOrEmpty(loginUsername.text) || string.IsNullOrEmpty(loginPassword.text))
                return;

            _user = loginUsername.text.Trim();
            _pwd = loginPassword.text.Trim();
            Debug.Log( "manual login USER: " + _user );

            login.StartLoginSequence( _user, _pwd );
        }
        #endregion LOGIN


        #region UI

        public override void OnStartupDone()
        {
            base.OnStartupDone();
            // Runs once startup ends, so fields filled from a stored user can enable the button.
            CheckMailAndPassFilled();
        }

        public override void ShowUI()
        {
            gameObject.SetActive(true);
            SelectField( loginUsername );
        }

        public override void HideUI()
        {
            gameObject.SetActive(false);
        }

        public override void SetFields( string username, string password )
        {
            loginUsername.text = username;
            loginPassword.text = password;
        }

        public override void ResetFields()
        {
            // Keeps the username so that after a failed login only the password has to be retyped.
            // Focus goes to whichever field needs input.
            loginPassword.text = "";
            if( string.IsNullOrWhiteSpace( loginUsername.text ) )
                SelectField( loginUsername );
            else
                SelectField( loginPassword );
        }
        #endregion

        #region MONOBEHAVIOUR

        private void SelectField( TMP_InputField field )
        {
            UI_Utils.SetFocus( field );
            // Also recorded directly, so the Tab logic sees focus that was set from code.
            selectedField = field;
        }

        private void Start()
        {
            loginUsername.onSelect.AddListener( ( a ) => { selectedField = loginUsername; } );
            loginPassword.onSelect.AddListener( ( a ) => { selectedField = loginPassword; } );
            // A Tab press deselects the field in the same frame. Keeping selectedField in that
            // case lets Update toggle from it instead of treating focus as lost.
            loginUsername.onDeselect.AddListener( ( a ) =>
             {
                 if( selectedField == loginUsername && !Input.GetKeyDown( KeyCode.Tab ) )
                     selectedField = null;
             } );
            loginPassword.onDeselect.AddListener( ( a ) =>
            {
                if( selectedField == loginPassword && !Input.GetKeyDown( KeyCode.Tab ) )
                    selectedField = null;
            } );
        }

        private void Update()
        {
            // Popups and covering panels take priority, so neither Tab nor Enter reaches the form
            // while one is open.
            if( Input.anyKeyDown )
            {
                if( PopupManager.AnyPopupIsOpen() )
                   return;

                if( coveringPanels.Any( x => x.IsOpen() ) )
                    return;

                if( Input.GetKeyDown( KeyCode.Tab ) )
                {
                    // With no tracked field, Tab goes to the username if it is blank and to the
                    // password otherwise; for example, a prefilled username sends focus to the
                    // password.
                    if( selectedField == loginUsername )
                        SelectField( loginPassword );
                    else if( selectedField == loginPassword )
                        SelectField( loginUsername );
                    else if( string.IsNullOrWhiteSpace( loginUsername.text ) )
                        SelectField( loginUsername );
                    else
                        SelectField( loginPassword );
                }
                // Checked separately from Tab. StartLogin itself ignores the press while either
                // field is empty.
                if( Input.GetKeyDown( KeyCode.Return ) || Input.GetKeyDown( KeyCode.KeypadEnter ) )
                    StartLogin();
            }
        }

        #endregion

        /// <summary>
        /// Whitespace-only text counts as empty here, so the button is interactable only when both
        /// fields contain non-whitespace characters.
        /// </summary>
        public void CheckMailAndPassFilled()
        {
            userFilled = !string.IsNullOrWhiteSpace( loginUsername.text );
            passFilled = !string.IsNullOrWhiteSpace( loginPassword.text );

            loginButton.SetInteractable( userFilled && passFilled );
        }
    }
}
