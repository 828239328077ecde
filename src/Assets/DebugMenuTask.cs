/*
 * Shows one task row in a debug menu: a label, an active toggle and four subtask toggles, of which
 * Init shows only the first numSubtasks and clears all of them.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugMenuTask : MonoBehaviour
{
    public Toggle TaskActive;
    public Text Label;
    public Toggle[] SubtaskToggles = new Toggle[4];

    public void Init(string label, int numSubtasks)
    {
        Label.text = label;
        for (int i = 0; i < 4; i++)
        {
            // The loop always indexes 0 to 3, so SubtaskToggles needs four entries; numSubtasks 2
            // shows toggles 0 and 1.
            SubtaskToggles[i].gameObject.SetActive(i < numSubtasks);
            SubtaskToggles[i].isOn = false;
        }
        TaskActive.isOn = false;
    }

    public void SetTaskActive(bool active)
    {
        TaskActive.isOn = active;
    }

    public bool IsTaskActive()
    {
        return TaskActive.isOn;
    }

    public void SetSubtaskProgress(int progress)
    {
        for (int i = 0; i < 4; i++)
        {
            // Progress 3 turns on toggles 0 to 2, including hidden ones.
            SubtaskToggles[i].isOn = (i < progress);
        }
    }

    public int GetNumTogglesOn()
    {
        int numTogglesOn = 0;
        foreach(Toggle t in SubtaskToggles)
        {
            if(t.isOn)
            {
                numTogglesOn++;
            }
        }
        return numTogglesOn;
    }
}
