/*
 * Drives a tabbed debug panel whose shared state is _showing and _selectedTabIndex. Initialize
 * gives each tab its index and toggle callback, hides it and hooks its button, after which the
 * debug button opens and closes the container. Selecting a different tab shows it, hides the rest
 * and recolours the buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugMenu : MonoBehaviour
{
//Data
public DebugMenuTab[] MenuTabs;

//UI Elements
public Button[]   TabButtons;
public GameObject TabContainer;
public GameObject TabButtonPrefab;
public Button     DebugButton;

//Internal State
private bool      _showing = false;
private int       _selectedTabIndex = 0;

/// <summary>
/// Must run before any button is clicked, and TabButtons needs at least as many entries as
/// MenuTabs, matched by index. The tab variable is declared inside the loop, so each listener
/// captures its own tab and not the last one.
/// </summary>
public void Initialize()
{
    for (int i = 0; i < MenuTabs.Length; i++)
    {
        DebugMenuTab tab = MenuTabs[i];
        tab.TabIndex = i;
        tab.ToggleDebugMenu = ToggleDebugMenu;
        tab.Init();
        tab.HideTab();
        TabButtons[i].onClick.AddListener(() => ShowTab(tab));
    }
    DebugButton.onClick.AddListener(ToggleDebugMenu);
    TabContainer.SetActive(false);
}

/// <summary>
/// Shows or hides only the selected tab along with the container; the debug button turns white
/// while the panel is open and clear while it is closed.
/// </summary>
public void ToggleDebugMenu()
{
    if (_showing)
    {
        MenuTabs[_selectedTabIndex].HideTab();
        TabContainer.SetActive(false);
        DebugButton.image.color = Color.clear;
    }
    else
    {
        MenuTabs[_selectedTabIndex].ShowTab();
        TabButtons[_selectedTabIndex].image.color = Color.grey;
        TabContainer.SetActive(true);
        DebugButton.image.color = Color.white;
    }
    _showing = !_showing;
}

private void ShowTab(DebugMenuTab tab)
{
    // Clicking the tab that is already selected does nothing. Otherwise every tab is visited, so
    // exactly one is shown with a grey button and the rest are hidden with white buttons.
    if (_selectedTabIndex != tab.TabIndex)
    {
        _selectedTabIndex = tab.TabIndex;

        for (int i = 0; i < MenuTabs.Length; i++)
        {
            if (i == _selectedTabIndex)
            {
                MenuTabs[i].ShowTab();
                TabButtons[i].image.color = Color.grey;
            }
            else
            {
                MenuTabs[i].HideTab();
                TabButtons[i].image.color = Color.white;
            }
        }
    }
}
}
