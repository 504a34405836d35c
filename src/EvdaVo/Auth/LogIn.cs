/*
 * Drives the email login form. Tab moves focus to the password field, and Return submits when both
 * fields are non-empty. LoginUser signs out any current user, then calls AuthController's email
 * sign-in. The screen reacts to AuthController's static events: a success clears the fields, each
 * login error opens a localized error modal, and the not-verified event opens a modal and signs
 * out. That last handler is attached per attempt.
 */
using UnityEngine;
using TMPro;
using Firebase.Auth;
using EvdaVo.Auth;
using EvdaVo.Widgets;

namespace EvdaVo.Auth{

    public class LogIn : MonoBehaviour
    {
        [SerializeField] private GameObject _emailFieldGO;
        [SerializeField] private GameObject _passwordFieldGO;

        [SerializeField] private TMP_InputField _emailField;
        [SerializeField] private TMP_InputField _passwordField;
        [SerializeField] private GameObject _modalWindow;
        [SerializeField] private GameObject _modalWindowsGroup;
        

        void Update()
        {
            // Tab always selects the password field; it does not cycle back to email.
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(_passwordFieldGO, new UnityEngine.EventSystems.BaseEventData(UnityEngine.EventSystems.EventSystem.current));
            }
            
            if (Input.GetKeyDown(KeyCode.Return))
            {
                if(!string.IsNullOrEmpty(_emailField.text) && !string.IsNullOrEmpty(_passwordField.text))
                {
                    LoginUser();
                }
            }
        }
        
        private void Awake()
        {
            // The events are static and outlive this object, so the handlers added here are
            // removed in OnDestroy.
            AuthController.OnLoginSucceeded += LoginSucceded;
            AuthController.OnLoginError += LoginError;
        }

        private void OnDestroy()
        {
            AuthController.OnLoginSucceeded -= LoginSucceded;
            AuthController.OnLoginError -= LoginError;
            // Also removes the per-attempt handler in case the screen closes before that event
            // fires.
            AuthController.OnAccountNotVerified -= AccountNotVerified;
        }
                
        public void LoginSucceded(FirebaseUser user)
        {
            ResetFields();
        }

        public void LoginError(string error)
        {
           // The error text passed in is only used to trigger the modal. The modal always shows
           // the localized login_error entry.
           Debug.Log("LOGINERROR " + LanguageManager.Instance.GetUIText("login_error"));
           GameObject modal = Instantiate(_modalWindow) ;
           modal.transform.SetParent(_modalWindowsGroup.transform,false);
           modal.GetComponent<CustomModal>().Setup("Error",LanguageManager.Instance.GetUIText("login_error"));
           modal.GetComponent<Animator>().Play("Panel In");
        }

        public void AccountNotVerified()
        {
            // Detaches itself, so one attempt produces at most one not-verified modal.
            AuthController.OnAccountNotVerified -= AccountNotVerified;
           Debug.Log("ACCOUNTNOTVERIFIED");
           GameObject modal = Instantiate(_modalWindow) ;
           modal.transform.SetParent(_modalWindowsGroup.transform,false);
           CustomModal customModal= modal.GetComponent<CustomModal>();
           Animator anim= modal.GetComponent<Animator>();
           customModal.Setup( LanguageManager.Instance.GetUIText("cuenta_no_verificada"),LanguageManager.Instance.GetUIText("cuenta_no_verificada_descripcion"));
           anim.Play("Panel In");
           FirebaseAuth.DefaultInstance.SignOut();

        }
        
        public void LoginUser(){
            // Subscribes once per attempt; a handler left from an earlier attempt is removed first.
            AuthController.OnAccountNotVerified -= AccountNotVerified;
            AuthController.OnAccountNotVerified += AccountNotVerified;
            if(FirebaseAuth.DefaultInstance.CurrentUser != null)
            {
                FirebaseAuth.DefaultInstance.SignOut();
            }
            // The returned task is not awaited; the result arrives through the events subscribed
            // above.
            AuthController.Instance.SigninWithEmailAsync(_emailField.text, _passwordField.text);
        }

        private void ResetFields()
        {
            _emailField.text = "";
            _passwordField.text = "";
        }
    }

} // Auth Namespace Close
