/*
 * Drives the in-game tutorial as a sequence of steps. A TutorialState chooses which objects to
 * switch on and off and which new controls to introduce, and a TutorialHudState marks the current
 * HUD step, which player actions end through StopStateHud. Newly introduced controls are pulled to
 * a central anchor, held there for tutWaitTime, then slid back by Update, which then advances the
 * objective text and HUD step according to current. Objective messages go through TutorialMsg, and
 * TextDone together with Update fades them out after tutShowTime. AnimateThis freezes the tank,
 * and TextDone or the controller popup animation unfreezes it.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class TutorialCanvas : MonoBehaviour {
    [Header("Tutorial Canvas")]
    [SerializeField]
    TutorialCanvasStates[] states;
    [SerializeField]
    TutorialCanvasStates[] tutorialHudStates;
    [SerializeField]
    TutorialText currentText;
    [SerializeField]
    Transform aniCenter;
    [HideInInspector]
    public bool animating = false;

    [SerializeField]
    TutorialMsg objectiveCont;
    public GameObject eventSystem;
    public Animator buttonBg;
    public bool secondaryFinish = false;
    [SerializeField]
    Graphic[] toFade;
    /// <summary>
    /// Inspector alphas of toFade, recorded in Awake so StopStateHud can undo the 0.2 dimming.
    /// </summary>
    float[] defaultAlpha;

    [SerializeField]
    FadeScript npcAnimator;
    [SerializeField]
    Text npcText;

    [SerializeField]
    GameObject controllerPopup;

    [Header("Tutorial Speed")]
    [SerializeField]
    float tutShowTime = 1.0f;
    [SerializeField]
    float tutWaitTime = 2.2f;
    [SerializeField]
    float tutSlideOutSpeed = 6.0f;

    /// <summary>
    /// Set by TextDone; while true, Update hides the message once textMoveTimer passes tutShowTime,
    /// and NextText postpones itself.
    /// </summary>
    bool objectiveFadeOut = false;
    /// <summary>
    /// Seconds since SetText last showed a message.
    /// </summary>
    float textMoveTimer = 0;
    /// <summary>
    /// Non-null only while a group of controls is being presented; Update uses it as the animation
    /// flag.
    /// </summary>
    GameObject[] animatedObject = null;
    /// <summary>
    /// Positions the presented objects had before being moved to aniCenter; Update slides them back
    /// here.
    /// </summary>
    Vector3[] animatedObjectPosition = null;
    float animatedTimer = 0f;
    bool buttonBgOut = false;
    /// <summary>
    /// Parent that the presented objects are reattached to when their slide ends.
    /// </summary>
    Transform animParent;

    TutorialHudState currentHud = TutorialHudState.primarySelect;
    [HideInInspector]
    public TutorialState current = TutorialState.primary;

    /// <summary>
    /// Set by the first StopStateHud call that passes the current-step check.
    /// </summary>
    bool movementFinished = false;

    public System.Action HideCallback;

    public static TutorialCanvas Instance;

    private void Awake() {
        Instance = this;
        // Outside the tutorial the component disables itself; Unity then calls neither Start nor
        // Update, but public methods stay callable.
        if (NetworkManager.tutorial) {
            MyAnalytics.TrackFtueInGame(0, "movement");
            SetState(TutorialState.movement);
        } else {
            enabled = false;
        }
        // Must run before any StopStateHud call, which reads these values by index.
        defaultAlpha = new float[toFade.Length];
        for (int i = 0; i < defaultAlpha.Length; i++) {
            defaultAlpha[i] = toFade[i].color.a;
        }
	}

    private void Start() {
        // Hides the first HUD step, the first state's animated objects and the whole canvas until
        // ShowFirstHud and WaitForAnimation bring them back.
        for (int i = 0; i < tutorialHudStates[0].turnOn.Length; i++) {
            tutorialHudStates[0].turnOn[i].SetActive(false);
        }
        for (int i = 0; i < states[0].animatedOn.Length; i++) {
            states[0].animatedOn[i].SetActive(false);
        }
        GetComponent<Canvas>().enabled = false;
    }

    private void Update() {
        // Example with defaults: TextDone resets the timer through SetText, so about 1.0 s later
        // the out animation plays, and TextOff disables the box 0.5 s after that.
        if (objectiveFadeOut && textMoveTimer > tutShowTime) {
            objectiveCont.HideText();
            objectiveFadeOut = false;
            Invoke("TextOff", 0.5f);
        }
        textMoveTimer += Time.deltaTime;
        if (animatedObject != null) {
            animatedTimer += Time.deltaTime;
            // Presented controls sit at aniCenter for tutWaitTime (2.2 s by default) before
            // sliding back.
            if (animatedTimer < tutWaitTime) return;
            if (!buttonBgOut) {
                buttonBg.Play("new_input_bg_out");
                buttonBgOut = true;
            }
            bool thisFinished = false;
            for (int i = 0; i < animatedObject.Length; i++) {
                // sqrMagnitude > 1 means the object is more than one world unit from its home.
                if ((animatedObject[i].transform.position - animatedObjectPosition[i]).sqrMagnitude > 1) {
                    // Exponential approach: at 60 fps the factor is 6/60 = 0.1, so each frame
                    // covers about a tenth of the remaining distance.
                    animatedObject[i].transform.position = Vector3.Lerp(animatedObject[i].transform.position, animatedObjectPosition[i], Time.deltaTime * tutSlideOutSpeed);
                }
                else thisFinished = true;
            }
            // Once the loop has marked an object within one unit, every presented object is
            // snapped home and reattached, which ends the presentation.
            if (thisFinished) {
                // returning to normal state
                for (int i = 0; i < animatedObject.Length; i++) {
                    animatedObject[i].transform.position = animatedObjectPosition[i];
                    animatedObject[i].transform.SetParent(animParent);
                }
                // The next step depends on which state introduced these controls; the superweapon
                // path waits one second in ShowSuperWeapon before advancing.
                switch(current) {
                    case TutorialState.primary:
                        NextText();
                        SetStateHud(TutorialHudState.primaryShoot);
                        eventSystem.SetActive(true);
                        break;
                    case TutorialState.secondary:
                        CameraSmoothFollow.Instance.tankController.freezed = true;
                        NextText();
                        SetStateHud(TutorialHudState.secondarySelect);
                        eventSystem.SetActive(true);
                        break;
                    case TutorialState.superweapon:
                        CameraSmoothFollow.Instance.tankController.freezed = true;
                        Invoke("ShowSuperWeapon", 1);
                        break;
                    default:
                        eventSystem.SetActive(true);
                        break;
                }
                animating = false;
                // Clearing this stops Update from running the presentation block again.
                animatedObject = null;
            }
        }
    }
    
    /// <summary>
    /// Reverses what Start hid and shows the Collect objective.
    /// </summary>
    public void ShowFirstHud() {
        SetText(LocalizationManager.GetTermTranslation("Tutorial/" + TutorialText.Collect.ToString()));
        for (int i = 0; i < tutorialHudStates[0].turnOn.Length; i++) {
            tutorialHudStates[0].turnOn[i].SetActive(true);
        }
        for (int i = 0; i < states[0].animatedOn.Length; i++) {
            states[0].animatedOn[i].SetActive(true);
        }
    }

    /// <summary>
    /// Indexes states by (int)state, so state must have a matching entry. Primary defers its
    /// presentation until the crash camera is deployed; secondary presents at once and stops the
    /// active weapon firing; superweapon freezes the tank and refreshes the superweapon button.
    /// </summary>
    public void SetState(TutorialState state) {
        current = state;
        if (current == TutorialState.primary || current == TutorialState.secondary) {
            AnimateThis(states[(int)state].animatedOn, current == TutorialState.primary);
            if (current == TutorialState.secondary) {
                CameraSmoothFollow.Instance.tankController.weaponsController.activeWeapon.StopShooting();
            } else {
                // The canvas stays hidden while the crash camera animates; WaitForAnimation
                // enables it again.
                GetComponent<Canvas>().enabled = false;
                TutorialManager.Instance.heliCrashCamera.GetComponent<Animator>().enabled = true;
            }
        }
        if (state == TutorialState.superweapon) {
            CameraSmoothFollow.Instance.tankController.freezed = true;
            WeaponButtons.Instance.RefreshSuperWeaponBtn(true);
        }
        // Switch-offs run before switch-ons, so an object in both lists ends up active.
        for (int i = 0; i < states[(int)state].turnOff.Length; i++) {
            states[(int)state].turnOff[i].SetActive(false);
        }
        for (int i = 0; i < states[(int)state].turnOn.Length; i++) {
            states[(int)state].turnOn[i].SetActive(true);
        }
    }

    /// <summary>
    /// Freezes the tank first, so the deferred path and an empty array both leave it frozen.
    /// Otherwise the objects are moved to aniCenter, and Update brings them back.
    /// </summary>
    public void AnimateThis(GameObject[] go, bool wait = false) {
        CameraSmoothFollow.Instance.tankController.freezed = true;
        if (wait) {
            StartCoroutine(WaitForAnimation(go));
            return;
        }
        if (go == null || go.Length == 0) return;
        buttonBgOut = false;
        buttonBg.gameObject.SetActive(true);
        buttonBg.Play("new_input_bg");
        // The banner label is the localized term named after the current TutorialState, for
        // example Tutorial/secondary.
        buttonBg.GetComponentInChildren<Text>(true).text = LocalizationManager.GetTermTranslation("Tutorial/" + current.ToString());
        animatedObject = go;
        animatedObjectPosition = new Vector3[animatedObject.Length];
        animatedTimer = 0f;
        animating = true;
        // Input stays blocked until Update finishes the presentation and enables the event system
        // again.
        eventSystem.SetActive(false);
        // Chooses by the HUD step after currentHud. The parent and aniCenter get equal and
        // opposite vertical offsets of 100, 66 or 48, and any other step leaves them unchanged.
        switch((TutorialHudState)((int) currentHud + 1)) {
            case TutorialHudState.primaryShoot:
                aniCenter.parent.GetComponent<RectTransform>().anchoredPosition = Vector2.up * 100;
                aniCenter.GetComponent<RectTransform>().anchoredPosition = Vector2.up * -100;
                break;
            case TutorialHudState.secondarySelect:
                aniCenter.parent.GetComponent<RectTransform>().anchoredPosition = Vector2.up * 66;
                aniCenter.GetComponent<RectTransform>().anchoredPosition = Vector2.up * -66;
                break;
            case TutorialHudState.superWeaponSelect:
                aniCenter.parent.GetComponent<RectTransform>().anchoredPosition = Vector2.up * 48;
                aniCenter.GetComponent<RectTransform>().anchoredPosition = Vector2.up * -48;
                break;
        }
        for (int i = 0; i < go.Length; i++) {
            // animParent is overwritten for each object, so after the loop it holds the last
            // object's parent.
            animParent = go[i].transform.parent;
            animatedObjectPosition[i] = go[i].transform.position;
            go[i].transform.position = aniCenter.position;
            go[i].transform.SetParent(aniCenter);
            go[i].SetActive(true);
        }
        // Dims the rest of the HUD for the upcoming step while the introduced controls stay
        // bright.
        FadeThis((TutorialHudState)((int)currentHud + 1));
    }

    public void SetStateHud(TutorialHudState state) {
        // Analytics numbers skip two values. Movement was sent as 0 in Awake, HUD steps below 4
        // keep their value, and step 4 is sent as 6 and step 5 as 7.
        MyAnalytics.TrackFtueInGame((int)state >= 4 ? (int)state + 2 : (int)state, state.ToString());
        currentHud = state;
        if(state == TutorialHudState.superWeaponSelect) {
            eventSystem.SetActive(true);
        }
        for (int i = 0; i < tutorialHudStates[(int)state].turnOff.Length; i++) {
            tutorialHudStates[(int)state].turnOff[i].SetActive(false);
        }
        for (int i = 0; i < tutorialHudStates[(int)state].turnOn.Length; i++) {
            tutorialHudStates[(int)state].turnOn[i].SetActive(true);
        }
        // superweaponShoot returns before dimming; FadeThis ignores that step as well.
        if (currentHud == TutorialHudState.superweaponShoot) return;
        FadeThis(state);
    }

    /// <summary>
    /// Ignored unless state is the current HUD step, so an old or repeated button press does
    /// nothing. The movement step can finish only once, tracked by movementFinished.
    /// </summary>
    public void StopStateHud(TutorialHudState state) {
        if (currentHud != state) return;
        if (state == TutorialHudState.movement && movementFinished) return;
        if (!movementFinished) {
            movementFinished = true;
        }

        if (state == TutorialHudState.secondaryShoot) {
            secondaryFinish = true;
        }
        for(int i = 0; i < tutorialHudStates[(int)state].turnOn.Length; i++) {
            tutorialHudStates[(int)state].turnOn[i].SetActive(false);
        }
        // Restores only graphics that are active now; inactive ones keep whatever alpha they had.
        if (toFade != null) {
            Color c;
            for (int i = 0; i < toFade.Length; i++) {
                if (toFade[i].gameObject.activeInHierarchy) {
                    c = toFade[i].color;
                    c.a = defaultAlpha[i];
                    toFade[i].color = c;
                }
            }
        }

        // Some steps chain directly. Ending secondarySelect locks the weapon buttons and starts
        // secondaryShoot, ending secondaryShoot unlocks them, and superWeaponSelect leads to
        // superweaponShoot.
        if (state == TutorialHudState.secondarySelect) {
            WeaponButtons.Instance.InteractabledSwitch(false);
            SetStateHud(TutorialHudState.secondaryShoot);
        }
        else if(state == TutorialHudState.secondaryShoot) {
            WeaponButtons.Instance.InteractabledSwitch(true);
        }
        else if(state == TutorialHudState.superWeaponSelect) {
            SetStateHud(TutorialHudState.superweaponShoot);
        }
    }

    /// <summary>
    /// While a done message is still fading, retries every 1.5 s until Update clears
    /// objectiveFadeOut.
    /// </summary>
    public void NextText() {
        if (objectiveFadeOut) {
            Invoke("NextText", 1.5f);
            return;
        }
        int index = (int)currentText;
        index += 1;
        // Past the last TutorialText value the objective box is hidden and currentText keeps its
        // last value.
        if (index >= System.Enum.GetNames(typeof(TutorialText)).Length) {
            index = System.Enum.GetNames(typeof(TutorialText)).Length - 1;
            objectiveCont.gameObject.SetActive(false);
            return;
        }
        objectiveFadeOut = false;
        currentText = (TutorialText)index;
        switch (currentText) {
            case TutorialText.killNpc_1:
                // killNpc_1 and killNpc_5 share one localized format string, filled with
                // GamePool.NpcName(1) or GamePool.NpcName(5).
                SetText(string.Format(LocalizationManager.GetTermTranslation("Tutorial/killNpc"), GamePool.NpcName(1)));
                // The control-mode popup appears one second after this objective and freezes the
                // tank until the player picks a mode.
                Invoke("ShowControllerPopup", 1f);
                break;
            case TutorialText.killNpc_5:
                SetText(string.Format(LocalizationManager.GetTermTranslation("Tutorial/killNpc"), GamePool.NpcName(5)));
                break;
            case TutorialText.nuke:
                // The nuke objective is shown left-aligned beside the nuke image.
                SetText(LocalizationManager.GetTermTranslation("Tutorial/" + currentText.ToString()), false, true);
                break;
            default:
                SetText(LocalizationManager.GetTermTranslation("Tutorial/" + currentText.ToString()));
                break;
        }
    }

    void ShowControllerPopup() {
        CameraSmoothFollow.Instance.tankController.freezed = true;
        controllerPopup.SetActive(true);
    }

    public void TextDone() {
        // Does nothing when no message is shown or a done message is already fading, so repeated
        // calls unfreeze the tank only once.
        if (!objectiveCont.gameObject.activeSelf || objectiveFadeOut) return;
        CameraSmoothFollow.Instance.tankController.freezed = false;
        // The done message uses the ticket layout.
        SetText(LocalizationManager.GetTermTranslation("Tutorial/done"), true);
        objectiveFadeOut = true;
    }

    public void ShowNpcText(NpcText tx) {
        npcAnimator.gameObject.SetActive(true);
        // The localized term is npc followed by the NpcText name.
        npcText.text = LocalizationManager.GetTermTranslation("Tutorial/npc" + tx.ToString());
        npcAnimator.Fade(true, 4f);
    }

    public void HideNpc() {
        npcAnimator.Fade(false, 4f);
        // The callback fires at most once per assignment because it is cleared right after.
        if (HideCallback != null) {
            HideCallback();
        }
        HideCallback = null;
    }

    public void OnClickGoIt() {
        HideNpc();
    }

    public void OnClickManual() {
        // Toggles only when the saved mode differs, so the chosen mode ends up set either way.
        if (MyProfile.autoTarget) TopBar.Instance.SwitchControlMode();
        StartCoroutine(AnimateControllerPopup());
    }

    public void OnClickAuto() {
        if (!MyProfile.autoTarget) TopBar.Instance.SwitchControlMode();
        StartCoroutine(AnimateControllerPopup());
    }

    /// <summary>
    /// Shrinks the popup, then reveals the control-mode label and flies it, accelerating, from the
    /// popup's position to its own, and finally unfreezes the tank.
    /// </summary>
    System.Collections.IEnumerator AnimateControllerPopup() {
        // Read before the label moves, so this is the label's resting place.
        Vector3 target = TopBar.Instance.controlModeText.transform.parent.position;
        Vector3 origin = controllerPopup.transform.position;

        float time = Time.time;
        float progress = 0;
        while (progress < 1) {
            // Progress grows by five per second of elapsed time, so the scale reaches zero after
            // about 0.2 s.
            progress += (Time.time - time) * 5;
            time = Time.time;
            controllerPopup.transform.localScale = Vector3.one * (1 - progress);
            yield return null;
        }

        TopBar.Instance.controlModeText.transform.parent.gameObject.SetActive(true);
        controllerPopup.SetActive(false);
        progress = 0;
        float speed = 1f;
        while (progress < 1) {
            float dt = Time.time - time;
            // Speed starts at 1 and rises by 3 per second, so progress is about t + 1.5t² and the
            // flight takes about 0.55 s.
            speed += dt * 3;
            progress += dt * speed;
            time = Time.time;
            TopBar.Instance.controlModeText.transform.parent.position = Vector3.Lerp(origin, target, progress);
            yield return null;
        }
        CameraSmoothFollow.Instance.tankController.freezed = false;
    }

    /// <summary>
    /// Polls each frame for the crash camera's deployed flag, then resets it so the next wait
    /// starts fresh.
    /// </summary>
    System.Collections.IEnumerator WaitForAnimation(GameObject[] go) {
        while (!TutorialManager.Instance.heliCrashCamera.deployed) {
            yield return null;
        }
        yield return new WaitForSeconds(0.5f);
        GetComponent<Canvas>().enabled = true;
        TutorialManager.Instance.heliCrashCamera.deployed = false;
        AnimateThis(go);
    }

    /// <summary>
    /// Sets alpha 0.2 on each active toFade graphic that is not one of the step's animatedOn
    /// objects or a descendant of one; the inner loop checks the graphic's own transform and every
    /// ancestor.
    /// </summary>
    void FadeThis(TutorialHudState state) {
        if (state == TutorialHudState.superweaponShoot) return;
        Color c;
        bool shouldFade = true;
        for (int i = 0; i < toFade.Length; i++) {
            shouldFade = true;
            if (!toFade[i].gameObject.activeInHierarchy)  {
                shouldFade = false;
                continue;
            }
            for (int j = 0; j < tutorialHudStates[(int)state].animatedOn.Length; j++) {
                for (Transform t = toFade[i].transform; t != null; t = t.parent) {
                    if (t == (tutorialHudStates[(int)state].animatedOn[j].transform)) {
                        shouldFade = false;
                        break;
                    }
                }
            }
            if (shouldFade) {
                c = toFade[i].color;
                c.a = 0.2f;
                toFade[i].color = c;
            }
        }
    }

    /// <summary>
    /// Reactivates the box if TextOff hid it and restarts the timer that Update uses for the done
    /// fade-out.
    /// </summary>
    void SetText(string s, bool ticket = false, bool nuke = false) {
        if (!objectiveCont.gameObject.activeSelf) {
            objectiveCont.gameObject.SetActive(true);
        }
        textMoveTimer = 0;
        objectiveCont.ShowText(s, ticket, nuke);
    }

    /// <summary>
    /// Invoked 0.5 s after HideText so the out animation can play first.
    /// </summary>
    void TextOff() {
        objectiveCont.gameObject.SetActive(false);
    }

    void ShowSuperWeapon() {
        NextText();
        SetStateHud(TutorialHudState.superWeaponSelect);
        eventSystem.SetActive(true);
    }
}
