/*
 * Shows a user's resource count as a grouped number on a tk2dTextMesh. Start reads the current
 * user's count once. ListenForChanges starts a coroutine that polls the given user's count every
 * second and rewrites the text only when the count differs.
 */
using Engine;
using UnityEngine;
using System.Collections;

public class ResourceView : MonoBehaviour
{
    public string ResourceName;
    public tk2dTextMesh ResourceText;
    private Engine.User TrackedUser { get; set; }
    private bool PauseUpdate {get; set;}
    private double resource;
    
    public double ResourceValue
    {
        get { return resource; }
        set
        {
            resource = value;
            ResourceText.text = FormatCurrency(value);
        }
    }

    string FormatCurrency(double amount)
    {
       // The format groups thousands and shows no decimals, so 1234567.8 becomes "1,234,568".
       return string.Format("{0:#,###0}", amount);
    }

    void Start()
    {
        ResourceValue = UserManager.Instance.User.GetResource(ResourceName).Count;
    }
    
    public void ListenForChanges(Engine.User user)
    {
        TrackedUser = user;
        StartCoroutine(CheckForResourceUpdate());
    }
    
    IEnumerator CheckForResourceUpdate()
    {
        // Runs until the object is destroyed or the coroutine is stopped. Each call to
        // ListenForChanges starts an additional loop.
        while (true) {
        OnResourceChanged(ResourceValue,TrackedUser.GetResource(ResourceName).Count);
            yield return new WaitForSeconds(1f);
    	}
    }
    
    void OnResourceChanged(double oldValue, double newValue)
    {
        if (oldValue == newValue)
            return;
        ResourceValue = newValue;
    }
}
