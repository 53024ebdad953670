using UnityEngine;

/// <summary>
/// Tabs of which one is selected: a click selects the tab and raises TabClick.
/// </summary>
public class TabSet : MonoBehaviour
{
    public Tab[] Tabs;

    public event TabEventHandler TabClick;

    void Start()
    {
        foreach (Tab tab in Tabs)
        {
            Tab clicked = tab;
            clicked.UIItem.OnClick += () => OnTabClicked(clicked);
        }
    }

    /// <summary>
    /// Selects the tab, the others unselected, without raising TabClick.
    /// </summary>
    public void EnableTab(Tab selected)
    {
        foreach (Tab tab in Tabs)
        {
            if (tab == selected)
            {
                tab.Enable();
            }
            else
            {
                tab.Disable();
            }
        }
    }

    private void OnTabClicked(Tab tab)
    {
        EnableTab(tab);
        if (TabClick != null)
        {
            TabClick(this, new TabEventArgs(tab));
        }
    }
}
