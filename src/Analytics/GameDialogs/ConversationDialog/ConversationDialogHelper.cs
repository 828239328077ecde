/*
 * Finds the loaded conversation dialog by its key and tells it to swap its text.
 */
using UnityEngine;

public class ConversationDialogHelper : MonoBehaviour
{
	public void ShowNextConversationText()
	{
		ConversationDialog dialog = UIDialogManager.GetLoadedDialog<ConversationDialog>("ConversationDialog");
		dialog.SwapText();
	}
}
