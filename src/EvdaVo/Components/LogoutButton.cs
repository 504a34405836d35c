/*
 * Shows the logout button only when a Firebase user is signed in on a non-mobile device. Logout
 * signs out, waits half a second and loads the Menu scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using EvdaVo.Components;
using EvdaVo.Database;
using Firebase.Auth;
using System.Collections;

namespace EvdaVo.Components
{
    public class LogoutButton : MonoBehaviour
    {
        bool _loggingOut;

        void Start()
        {
            // Send the event if anybody is logged in
            if (FirebaseAuth.DefaultInstance.CurrentUser != null)
            {
                // With no signed-in user this is not called, so the button keeps the active state
                // the scene gave it.
                LoginSucceded(FirebaseAuth.DefaultInstance.CurrentUser);
            }
        }

        void LoginSucceded(FirebaseUser user)
        {
            // If we have a user an is not mobile, we show the button
            if (user != null && !DataController.Instance.isMobile)
            {
                gameObject.SetActive(true);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        public void Logout()
        {
            // _loggingOut is set and never cleared here, so repeat clicks on this instance start
            // no second sign-out.
            if (!_loggingOut)
            {
                StartCoroutine(LogoutAsync());
            }
        }

        public IEnumerator LogoutAsync()
        {
            _loggingOut = true;
            FirebaseAuth.DefaultInstance.SignOut();
            yield return new WaitForSeconds(0.5f);
            SceneManager.LoadScene("Menu");
        }
    }
}
