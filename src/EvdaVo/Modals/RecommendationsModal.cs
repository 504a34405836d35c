/*
 * Rebuilds the recommendations list at Start and on each menu change, user setup or successful
 * login. Setup clears ContentGroup, stops when there is no current user and reads whether that
 * user is an admin. It then instantiates a RecommendationButton for each recommendation that is
 * not hidden and is either not admin-only or seen by an admin. Each button gets only the record
 * and its translation ids, with no windows to open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvdaVo.Auth;
using EvdaVo.Buttons;
using EvdaVo.Database;
using EvdaVo.Menu;

namespace EvdaVo.Modals
{
    public class RecommendationsModal : UnityEngine.MonoBehaviour
    {

        [SerializeField] GameObject ContentGroup;

        [SerializeField] GameObject Buttons;

        /// <summary>
        /// True only while Setup runs its body. All work finishes before the first yield, so the
        /// flag blocks only a Setup that is started from inside that body.
        /// </summary>
        bool settingUp;
        private void Start()
        {
            MenuManager.OnMenuChange += Run;
            VMCurrentUser.OnUserSetup += Run;

            AuthController.OnLoginSucceeded += Run;
            Run();
        }
        private void OnDestroy()
        {
            MenuManager.OnMenuChange -= Run;
            VMCurrentUser.OnUserSetup -= Run;

            AuthController.OnLoginSucceeded -= Run;
        }
        void Restart()
        {
            foreach (Transform child in ContentGroup.transform)
            {
                // Destroy is deferred to the end of the frame, so old buttons remain children
                // until then.
                GameObject.Destroy(child.gameObject);
            }
        }
        void Run()
        {
            StartCoroutine(Setup());
        }
        /// <summary>
        /// The FirebaseUser argument is ignored; this overload only lets Run match a handler that
        /// passes one.
        /// </summary>
        void Run(Firebase.Auth.FirebaseUser user = null)
        {
            StartCoroutine(Setup());
        }
        IEnumerator Setup()
        {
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

            bool isAdmin = VMCurrentUser.Instance.vmUser.IsAdmin();

            foreach (var recommendation in DataController.Instance.recommendations.Records)
            {
                if (!recommendation.Hide)
                {

                    // Example: an admin-only recommendation appears when isAdmin is true and is
                    // skipped otherwise.
                    if (!recommendation.Admin || isAdmin)
                    {
                        GameObject result = Instantiate(Buttons, ContentGroup.transform);
                        result.name = recommendation.Code;

                        result.GetComponent<RecommendationButton>().Setup(recommendation, recommendation.ThumbnailTranslationId, recommendation.NameTranslationId, recommendation.DescriptionTranslationId);
                    }
                }
            }

            settingUp = false;
            yield return null;
            yield return null;

        }
    }
}
