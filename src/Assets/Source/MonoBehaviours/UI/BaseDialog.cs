/*
 * Points this dialog's Canvas at the dialog manager's UI camera if a manager exists, otherwise at
 * the main camera.
 */
using UnityEngine;
using UnityEngine.UI;

public class BaseDialog : MonoBehaviour {

    // Use this for initialization
    void Start () {
        if (UIDialogManager.Instance != null)
        {
            GetComponent<Canvas>().worldCamera = UIDialogManager.Instance.UICamera;
        }
        else
        {
            GetComponent<Canvas>().worldCamera = Camera.main;
        }
    }
}
