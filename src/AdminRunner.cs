using UnityEngine;

/// <summary>
/// Drives the admin overlay from the persisted UI's object: gives AdminController the UILogic
/// once, then draws the overlay on each GUI pass.
/// </summary>
public class AdminRunner : MonoBehaviour
{
    void Start()
    {
        AdminController.Instance.Init(GetComponent<UILogic>());
    }

    void OnGUI()
    {
        AdminController.Instance.Update();
    }
}
