/*
 * Reveals a message in a TextMeshProUGUI one letter at a time. ShowText clears the field and
 * starts a coroutine that appends each character in turn.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class TextTyper : MonoBehaviour
{
    public TextMeshProUGUI _textField;
    public float letterPause = 0.2f;

    private string _message = string.Empty;

    public void Start()
    {
        _textField = GetComponent<TextMeshProUGUI>();
    }

    public void ShowText(string text)
    {
        _message = text;
        _textField.text = string.Empty;

        StartCoroutine(TypeText());
    }

    private IEnumerator TypeText()
    {
        foreach (char letter in _message.ToCharArray())
        {
            _textField.text += letter;
            yield return 0;
            // Each letter waits one frame plus letterPause, so 10 letters at 0.2 take at least 2
            // seconds.
            yield return new WaitForSeconds(letterPause);
        }
    }

}
