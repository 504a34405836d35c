/*
 * Loads the named scene additively, keeping the scenes already loaded.
 */
using EvdaVo.Components;
using UnityEngine;
using UnityEngine.SceneManagement;
using EvdaVo.Database;

    public class LoadScene : MonoBehaviour
    {
        public void changeScene(string scene)
        {
            SceneManager.LoadScene(scene, UnityEngine.SceneManagement.LoadSceneMode.Additive);
        }
    }
