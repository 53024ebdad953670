using UnityEngine;

/// <summary>
/// A button that shows whether it can be pressed: enabled, it takes clicks and shows its enabled
/// look; disabled, it ignores them and shows the disabled look.
/// </summary>
public class EnableDisableButton : MonoBehaviour
{
    public tk2dUIItem Button;
    public GameObject EnabledState;
    public GameObject DisabledState;

    public bool IsEnabled { get; private set; }

    public void ToggleButtonState(bool enabled)
    {
        IsEnabled = enabled;
        if (Button != null)
        {
            Button.enabled = enabled;
        }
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
