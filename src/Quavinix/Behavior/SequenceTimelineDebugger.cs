/*
 * Shows an on-screen list of sequence actions, opened and closed with Ctrl+Shift+T. Start
 * publishes the component as the static Instance. Each logged action is put ahead of the text,
 * with the seconds since the last task-sequence start mark: red for SequenceAction, white
 * otherwise. The static FlagNewSequenceStartTimestamp and LogAction have empty bodies, so only the
 * instance methods have an effect.
 */
using UnityEngine;
using UnityEngine.UI;

public class SequenceTimelineDebugger : MonoBehaviour
{
public GameObject  sequenceDebuggerRootGO;
public Text        sequenceListTextArea;
private float      LastTaskSequenceStartTimestamp;
public static      SequenceTimelineDebugger Instance;

void Start () {
    SequenceTimelineDebugger.Instance = this;
}

void Update () {
    if(ShouldToggleDisplay())
    {
        // The text is cleared on every toggle, both when opening and when closing.
        sequenceListTextArea.text = string.Empty;
        sequenceDebuggerRootGO.SetActive(!sequenceDebuggerRootGO.activeSelf);
    }
}

private bool ShouldToggleDisplay()
{
    return (Input.GetKeyDown(KeyCode.T) && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) && (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)));
}

public static void FlagNewSequenceStartTimestamp()
{
}

public void FlagNewTaskSequenceStartInstance()
{
    LastTaskSequenceStartTimestamp = Time.time;
}

public static void LogAction(BaseAction argAction)
{
}

public void LogActionInstance(BaseAction argAction)
{
    // While the panel is hidden, actions are not recorded at all.
    if(sequenceDebuggerRootGO.activeSelf)
    {
        //Color for Sequence Actions
        string htmlColour = "#ffffffff";

        SequenceAction seqAction = argAction as SequenceAction;
        if(seqAction != null)
        {
            htmlColour = "#ff0000ff";
        }

        float deltaTime = Time.time - LastTaskSequenceStartTimestamp;
        string formattedString = string.Format("<color={0}>[{1}] {2}</color>   <  ", htmlColour, deltaTime.ToString("N2"), argAction._data.Key);
        // Putting the new entry first keeps the newest entry at the top.
        sequenceListTextArea.text = formattedString + sequenceListTextArea.text;
    }
}
}
