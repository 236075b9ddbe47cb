using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The chat's input field as the mobile keyboard edits it: its text is the field's text.
/// </summary>
public class UIChatInputMobile : MonoBehaviour
{
    public string text
    {
        get { return GetComponent<InputField>().text; }
        set { GetComponent<InputField>().text = value; }
    }
}
