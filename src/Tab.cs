using UnityEngine;

/// <summary>
/// One tab of a TabSet (or a lone toggle): its click item and its selected and unselected looks.
/// </summary>
public class Tab : MonoBehaviour
{
    public tk2dUIItem UIItem;
    public GameObject EnabledState;
    public GameObject DisabledState;

    public void Enable()
    {
        SetState(true);
    }

    public void Disable()
    {
        SetState(false);
    }

    private void SetState(bool enabled)
    {
        if (EnabledState != null)
        {
            EnabledState.SetActive(enabled);
        }
        if (DisabledState != null)
        {
            DisabledState.SetActive(!enabled);
        }
    }
}
