/*
 * Handles the registration form. RegisterUser sends the field texts to AuthController. When
 * OnRegisterSucceeded fires, after the verification mail send has finished, the fields are
 * cleared, a localized modal asks the user to verify the account, and the main panel manager is
 * switched to panel 0.
 */
using UnityEngine;
using TMPro;
using Michsky.UI.Zone;
using EvdaVo.Widgets;

namespace EvdaVo.Auth{

        public class Register : MonoBehaviour
        {
            [SerializeField] private TMP_InputField _emailField;
            [SerializeField] private TMP_InputField _passwordField;
            [SerializeField] GameObject _modalWindow;
            [SerializeField] GameObject _modalWindowsGroup;
            [SerializeField] private MainPanelManager _mainPanelManager;

            private void Awake()
            {
                // Subscribed for the object's whole lifetime; OnDestroy removes it because the
                // static event outlives this object.
                AuthController.OnRegisterSucceeded += RegisterSucceeded;
            }

            private void OnDestroy()
            {
                AuthController.OnRegisterSucceeded -= RegisterSucceeded;
            }

            public void RegisterSucceeded()
            {
                ResetFields();

                Debug.Log("REGISTERSUCCEEDED");
                GameObject modal = Instantiate(_modalWindow) ;
                modal.transform.SetParent(_modalWindowsGroup.transform,false);
                CustomModal customModal= modal.GetComponent<CustomModal>();
                Animator anim= modal.GetComponent<Animator>();
                customModal.Setup( LanguageManager.Instance.GetUIText("registro_exitoso_titulo"),LanguageManager.Instance.GetUIText("auth_verificar_cuenta"));
                anim.Play("Panel In");
                _mainPanelManager.PanelAnim(0);

            }
            
            public void RegisterUser(){
                // Not awaited; failures reach the user only through AuthController's OnLoginError.
                AuthController.Instance.RegisterWithEmailAsync(_emailField.text, _passwordField.text);
            }

            private void ResetFields()
            {
                _emailField.text = "";
                _passwordField.text = "";
            }

        }

}
