/*
 * A clickable tk2d UI item that holds a resource name and award total, and shows or hides its
 * SelectedState object when selected or deselected.
 */
using UnityEngine;

public class SelectOneItemObject : tk2dUIItem 
{

    public string ResourceName;
    public int TotalAward;
			
    public GameObject SelectedState;

    public void Select() 
    {
        SelectedState.SetActive(true);
    }

    public void Deselect() 
    {
         SelectedState.SetActive(false);
    }

}
