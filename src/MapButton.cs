using System;
using UnityEngine;

public class MapButton : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
    
    }
    /// <summary>
    /// Raised by RaiseClicked; no click is detected in this class.
    /// </summary>
    public event EventHandler Clicked;
     
    public void RaiseClicked()
    {
        if (Clicked != null)
        {
            Clicked(this, EventArgs.Empty);

        }

    }
    // Update is called once per frame
    void Update()
    {

    }
}
