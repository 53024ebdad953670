/*
 * Hides the scene's "MachineSpecificUI" object and shows ObjectsToShow while this component is
 * active. It reverses both when the component is disabled or destroyed. Each Unity event hook has
 * its own flag, so each instance chooses when hiding and showing happen. The tournament window
 * follows the same visibility when the TournamentsV2 experiment is 1.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;


public class HideUIWhileActive : MonoBehaviour
{
    public List<GameObject> ObjectsToShow;

    [Space(10)]
    public bool HideOnAwake = true;

    public bool HideOnEnable = true;
    public bool HideOnStart = true;
    public bool HideOnUpdate = true;

    [Space(10)]
    public bool ShowOnDisable = true;
    public bool ShowOnDestroy = true;

    private GameObject UIContainer;

    void Awake()
    {
        if (HideOnAwake)
        {
            // The container is looked up here only when HideOnAwake is set. HideUI and ShowUI look
            // it up again if it is still missing.
            UIContainer = GameObject.Find("MachineSpecificUI");
        }
    }

    void Update()
    {
        // Retries each frame while the container has not been found, for example when it appears
        // after this object. Once it is found, Update stops hiding.
        if (HideOnUpdate && UIContainer == null)
        {
            HideUI();
        }
    }

    void OnEnable()
    {
        if (HideOnEnable)
        {
            HideUI();
        }
    }

    void Start()
    {
        if (HideOnStart)
        {
            HideUI();
        }
    }

    void OnDisable()
    {
        if (ShowOnDisable)
        {
            ShowUI();
        }
    }

    void OnDestroy()
    {
        if (ShowOnDestroy)
        {
            ShowUI();
        }
    }

    private void HideUI()
    {
        if (UIContainer == null)
        {
            UIContainer = GameObject.Find("MachineSpecificUI");
        }

        if (UIContainer != null)
        {
            UIContainer.SetActive(false);
        }

        if (ObjectsToShow != null)
        {        
            foreach (GameObject obj in ObjectsToShow)
            {
                if(obj != null)
                    obj.gameObject.SetActive(true);
            }
        }

        ToggleTournamentWindowVisibility(false);
    }

    private void ShowUI()
    {
        // Disable any Machine specific buttons
        if (ObjectsToShow != null)
        { 
            foreach (GameObject go in ObjectsToShow)
            {
                if (go != null)
                    go.gameObject.SetActive(false);
            }
        }

        if (UIContainer == null)
        {
            UIContainer = GameObject.Find("MachineSpecificUI");
        }

        if (UIContainer != null)
        {
            UIContainer.SetActive(true);
        }

        ToggleTournamentWindowVisibility(true);
    }

    private void ToggleTournamentWindowVisibility(bool visible)
    {
        // Any value other than 1 from GetExperiment leaves the tournament window untouched.
        if (UserManager.Instance.GetExperiment("TournamentsV2") == 1)
        {
            UILogic uiLogic = FindObjectOfType<UILogic>();
            if (uiLogic != null && uiLogic.TournamentWindow != null && uiLogic.TournamentWindow.gameObject != null)
            {
                uiLogic.TournamentWindow.gameObject.SetActive(visible);
            }
        }
    }
}
