/*
 * Shows an icon and up to four text lines, hiding each element whose value is empty.
 */
using UnityEngine;

public class TournamentInfoLines : MonoBehaviour {

    public tk2dSprite Icon;
    public tk2dTextMesh Text1;
    public tk2dTextMesh Text2;
    public tk2dTextMesh Text3;
    public tk2dTextMesh Text4;

	void Start () {
	
	}
	
	void Update () {
	
	}

    /// <summary>
    /// Each slot is handled on its own: an unassigned field is skipped, an empty string hides the
    /// object, and any other value shows it and sets the sprite or text. Defaults are empty, so
    /// omitted arguments hide their slots. A null argument is not equal to string.Empty, so its
    /// object is shown and its text is set to null.
    /// </summary>
    public void SetInfo(string icon="", string text1="", string text2="", string text3="", string text4="")
    {
        if (Icon != null)
        {
            if (icon != string.Empty)
            {
                Icon.gameObject.SetActive(true);
                Icon.SetSprite(icon);
            }
            else
            {
                Icon.gameObject.SetActive(false);
            }
        }
        if(Text1 != null)
        {
            if(text1 != string.Empty)
            {
                Text1.gameObject.SetActive(true);
                Text1.text = text1;
            }
            else
            {
                Text1.gameObject.SetActive(false);
            }
        }
        if(Text2 != null)
        {
            if(text2 != string.Empty)
            {
                Text2.gameObject.SetActive(true);
                Text2.text = text2;
            }
            else
            {
                Text2.gameObject.SetActive(false);
            }
        }
        if(Text3 != null)
        {
            if(text3 != string.Empty)
            {
                Text3.gameObject.SetActive(true);
                Text3.text = text3;
            }
            else
            {
                Text3.gameObject.SetActive(false);
            }
        }
        if(Text4 != null)
        {
            if(text4 != string.Empty)
            {
                Text4.gameObject.SetActive(true);
                Text4.text = text4;
            }
            else
            {
                Text4.gameObject.SetActive(false);
            }
        }
    }
}
