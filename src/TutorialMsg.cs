/*
 * Shows one tutorial objective message, either centered or left-aligned beside a ticket or nuke
 * image, and plays the Animator's in and out clips. It starts hidden, and the showing flag tells
 * the FadeScript whether a message was already up when the next one arrives.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class TutorialMsg : MonoBehaviour
{
    [Header("Tutorial Msg")]
    [SerializeField]
    FadeScript toFade;
    [SerializeField]
    GameObject nukeImage;
    [SerializeField]
    GameObject ticketImage;
    [SerializeField]
    Text centered;
    [SerializeField]
    Text left;

    Animator anim;
    bool showing = true;
    
    void Awake() {
        anim = GetComponent<Animator>();
        centered.gameObject.SetActive(true);
        nukeImage.SetActive(false);
        ticketImage.SetActive(false);
        left.gameObject.SetActive(false);
        gameObject.SetActive(false);
        showing = false;
    }

    void OnDisable() {
        showing = false;
    }

    public void ShowText(string s, bool ticket=false, bool nuke = false) {
        toFade.StopAllCoroutines();
        // Passes whether a message was already visible; OnDisable clears that flag, so a
        // re-enabled box counts as hidden.
        toFade.ShowForce(showing);
        showing = true;

        anim.Play("tutorial_text");
        nukeImage.SetActive(nuke);
        ticketImage.SetActive(ticket);
        if (nuke || ticket) {
            left.text = s;
            left.gameObject.SetActive(true);
            centered.gameObject.SetActive(false);
        }
        else {
            centered.text = s;
            centered.gameObject.SetActive(true);
            left.gameObject.SetActive(false);
        }
    }

    public void HideText() {
        anim.Play("tutorial_text_out");
    }

    public void FadeIn() {
        toFade.Fade(true, 8f);
    }

    public void FadeOut() {
        toFade.Fade(false, 8f);
    }
}
