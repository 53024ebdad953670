/*
 * Pairs each MapButtons entry with the ActionButtons entry at the same index. Start shows the
 * first action button. A map click hides every action button and pops its own one in with a scale
 * tween, or leaves them all hidden when it was already showing, so a second click toggles it off.
 */
using UnityEngine;
using Holoville.HOTween;

public class MapManager : MonoBehaviour {

    public MapButton[] ActionButtons;
    public MapButton[] MapButtons;
    public SlotMachineView[] SlotMachines;

	// Use this for initialization
	void Start () {
        for (int i = 0; i < ActionButtons.Length; i++)
        {
            MapButton mapbutton = ActionButtons[i];
            // Copied so that each delegate keeps its own index instead of the shared loop
            // variable.
            int index = i;
            mapbutton.Clicked += delegate (object s, System.EventArgs e)
            {
                if (SlotMachines.Length > index )
                {
                }
            };
        }
        HideAllButtons(); 
        ShowButton(0);

        for (int i = 0; i < MapButtons.Length; i++)
        {
            MapButton mapbutton = MapButtons[i];
            int index = i;
            mapbutton.Clicked += delegate (object s, System.EventArgs e)
            {
                // Read before HideAllButtons, which would make it false. ActionButtons needs an
                // entry at each MapButtons index.
                bool wasActive = ActionButtons[index].gameObject.activeSelf; 
                HideAllButtons();
                if (!wasActive)
                    ShowButton(index);
                else
                   ActionButtons[index].gameObject.SetActive(!wasActive);
            };
        }

    }

    void HideAllButtons()
    {
        for (int i = 0; i < ActionButtons.Length; i++)
        {
            MapButton button = ActionButtons[i];
            button.gameObject.SetActive(false); 
        }
    }

    void ShowButton(int index)
    {

        ActionButtons[index].gameObject.SetActive(true);
        ActionButtons[index].transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
        
        // Grows from 0.3 to full scale over 0.5, with EaseOutBack overshooting slightly before
        // settling.
        HOTween.To(ActionButtons[index].transform, 0.5f,
           new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f))
           .Ease(EaseType.EaseOutBack));
    }
	
	// Update is called once per frame
	void Update () {
	
	}
}
