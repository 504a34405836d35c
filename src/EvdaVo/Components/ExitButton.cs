/*
 * Logs a message and quits the application when ExitApplication is called; Application.Quit has no
 * effect in the editor.
 */
using UnityEngine;
using ControlFreak2;
using UnityEngine.UI;
using CFDebug = ControlFreak2.CFDebug;

namespace EvdaVo.Components
{
    public class ExitButton : MonoBehaviour
    {

        public void ExitApplication()
        {
            Debug.Log("Exiting the Application");
            Application.Quit();
        }
    }
}
