/*
 * Polls once per frame until a MinimalBottomUI exists, sets its custom win frame text, and then
 * removes this component.
 */
using UnityEngine;
using System.Collections;

public class ChangeWinFrameLabel: MonoBehaviour
{
    public string TextToDisplay = string.Empty;

    private void Start()
    {
        ChangeLabel();
    }

    void ChangeLabel()
    {
        StartCoroutine(ChangeLabelCoroutine());
    }

    IEnumerator ChangeLabelCoroutine()
    {
        MinimalBottomUI label = null;
        while (label == null)
        {
            yield return null;
            label = FindObjectOfType<MinimalBottomUI>();
            if (label != null)
                label.CustomWinFrameText = this.TextToDisplay;
        }
  
        // This destroys only the component, after 0.1 seconds, not its GameObject.
        Destroy(this, .1f);
    }

}
