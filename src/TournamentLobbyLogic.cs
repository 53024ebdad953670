/*
 * Whenever enabled, locks the tournament button in its pressed look by disabling the item, showing
 * the down state and stopping the up-down component.
 */
using UnityEngine;

public class TournamentLobbyLogic : MonoBehaviour
{
    public tk2dUIItem TournamentButton;

    private void OnEnable()    {

        TournamentButton.enabled = false;
        tk2dUIUpDownButton button = TournamentButton.GetComponent<tk2dUIUpDownButton>();
        button.downStateGO.SetActive(true);
        button.upStateGO.SetActive(false);
        button.enabled = false;
    }
}
