/*
 * On click, hides the listed objects and reports the given tutorial number as done. With no
 * tutorial assigned, nothing happens, not even the hiding.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialClick : MonoBehaviour {

    public List<GameObject> GameObjectsToDeactivate;
    public PersistentStateMachineTutorial Tutorial;

    public void Clicked(int tutorial)
    {
        if (Tutorial)
        {
            foreach (GameObject go in GameObjectsToDeactivate)
            {
                go.SetActive(false);
            }

            Tutorial.TutorialDone(tutorial);
        }
    }
}
