/*
 * Shows a count badge with its number in a text mesh, and hides the object when the count is zero.
 */
using UnityEngine;

public class UIBadge : MonoBehaviour 
{
	public int Amount { get; private set; }
	public tk2dTextMesh TextMesh;

	void Awake()
	{
		Amount = 0;
	}
	
	public void Show( int badgeAmount )
	{
		// Stored before the zero check, so Amount stays current even when the badge hides.
		Amount = badgeAmount;

        if (badgeAmount == 0)
        {
            Hide();
            return;
        }

		if( TextMesh != null )
        {
            TextMesh.text = badgeAmount.ToString();
        }

        if (gameObject != null)
        {
            gameObject.SetActive(true);
        }
	}

	public void Hide()
	{
        if (gameObject != null)
        {
            gameObject.SetActive(false);
        }
	}
}
