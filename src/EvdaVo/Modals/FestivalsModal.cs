using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvdaVo.Auth;
using EvdaVo.Buttons;
using EvdaVo.Database;
using EvdaVo.Menu;

namespace EvdaVo.Modals
{
    /// <summary>
    /// Rebuilds the festival buttons on start, on menu change, on user setup and on login.
    /// </summary>
    public class FestivalsModal : UnityEngine.MonoBehaviour
    {

        [SerializeField] GameObject ContentGroup;

        [SerializeField] GameObject Buttons;
        [SerializeField] GameObject FestivalEventWindow;
        [SerializeField] GameObject FestivalAreaWindow;

        [SerializeField] Transform ModalWindow;


        bool settingUp;
        private void Start()
        {
            MenuManager.OnMenuChange += Run;
            VMCurrentUser.OnUserSetup += Run;

            AuthController.OnLoginSucceeded += Run;
            Run();
        }
        /// <summary>
        /// Unsubscribes from the static events so they don't call into a destroyed object.
        /// </summary>
        private void OnDestroy()
        {
            MenuManager.OnMenuChange -= Run;
            VMCurrentUser.OnUserSetup -= Run;

            AuthController.OnLoginSucceeded -= Run;
        }
        /// <summary>
        /// Destroy is deferred to the end of the frame, so old buttons remain with the new ones
        /// until then.
        /// </summary>
        void Restart()
        {
            foreach (Transform child in ContentGroup.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
        }
        void Run()
        {
            StartCoroutine(Setup());
        }
        /// <summary>
        /// Overload for handlers that pass a FirebaseUser. The user is ignored.
        /// </summary>
        void Run(Firebase.Auth.FirebaseUser user = null)
        {
            StartCoroutine(Setup());
        }


        IEnumerator Setup()
        {
            // Guards against overlapping rebuilds while one is running.
            if (settingUp) yield break;

            settingUp = true;
            Restart();

            if (VMCurrentUser.Instance.vmUser == null)
            {
                UnityEngine.Debug.Log("There is no user?");
                Run();
                settingUp = false;
                yield break;
            }

            foreach (var festival in DataController.Instance.festivals.Records)
            {
                if (!festival.Hide)
                {
                    // Festivals are filtered by HasAccess instead of the Admin flag that the
                    // complex and recommendation lists test.
                    if (festival.HasAccess())
                    {
                        GameObject result = Instantiate(Buttons, ContentGroup.transform);
                        result.name = festival.Code;
                        result.GetComponent<FestivalButton>().Setup(festival, ModalWindow, FestivalEventWindow, FestivalAreaWindow, festival.ThumbnailTranslationId, festival.NameTranslationId, festival.DescriptionTranslationId);
                    }
                    
                }
            }

            settingUp = false;
            yield return null;
            yield return null;

        }
    }
}
