/*
 * Slides the top and bottom bar panels off-screen when the garage goes full screen and back when
 * it leaves it. Awake records each bar's resting position as its origin. StartGarageFullScreen and
 * StopGarageFullScreen set the flag, cancel any running slide and start a new one. HideBars moves
 * the bars toward the serialized targets and ShowBars moves them back to the recorded origins.
 * Input through the UI event system is switched off while a slide runs.
 */
using UnityEngine;
using System.Collections;

public class UIAnimationManager : MonoBehaviour {

    public static UIAnimationManager Instance;

    [Header("Top Bar")]
    [SerializeField]
    private RectTransform panelTopBar;
    [SerializeField]
    private Vector2 tbTarget;

    /// <summary>
    /// Resting position captured in Awake; ShowBars returns the top bar here.
    /// </summary>
    private Vector2 tbOrigin;

    [Header("Bottom Bar")]
    [SerializeField]
    private RectTransform panelBottomBar;
    [SerializeField]
    private Vector2 bbTarget;

    private Vector2 bbOrigin;

    [Header("Animation Speed")]
    [SerializeField]
    private float animationSpeed = 1f;

    [HideInInspector]
    public bool isGarageFullScreen = false;
    
    private void Awake()
    {
        // The origins are read from the panels' positions at Awake, so both panels must already
        // sit at their resting places when this runs.
        Instance = this;

        tbOrigin = panelTopBar.anchoredPosition;
        bbOrigin = panelBottomBar.anchoredPosition;
    }

    public void StartGarageFullScreen()
    {
        isGarageFullScreen = true;

        // Stopping the running slide first keeps the two coroutines from writing the same
        // positions at once; the new slide then starts from wherever the bars were interrupted.
        StopAllCoroutines();
        StartCoroutine(HideBars());
    }

    public void StopGarageFullScreen()
    {
        isGarageFullScreen = false;

        StopAllCoroutines();
        StartCoroutine(ShowBars());
    }

    /// <summary>
    /// HideBars is the counterpart of ShowBars and differs only in its destinations, the serialized
    /// targets.
    /// </summary>
    private IEnumerator HideBars()
    {
        UIManager.Instance.eventSystem.SetActive(false);

        // Local start points are the bars' current positions rather than the stored origins, so a
        // reversal halfway through continues smoothly from there.
        Vector2 _tbOrigin = panelTopBar.anchoredPosition;
        Vector2 _bbOrigin = panelBottomBar.anchoredPosition;

        float startTime = Time.time;

        while (true)
        {
            // Elapsed seconds times speed: with animationSpeed 2, lerp reaches 1 after 0.5 s.
            // Vector2.Lerp clamps values above 1, so the last frame lands exactly on the target.
            // animationSpeed must be positive for the loop to end.
            float lerp = animationSpeed * (Time.time - startTime);

            panelTopBar.anchoredPosition = Vector2.Lerp(_tbOrigin, tbTarget, lerp);
            panelBottomBar.anchoredPosition = Vector2.Lerp(_bbOrigin, bbTarget, lerp);

            if (lerp >= 1f)
            {
                UIManager.Instance.eventSystem.SetActive(true);
                break;
            }

            yield return null;
        }
    }

    private IEnumerator ShowBars()
    {
        UIManager.Instance.eventSystem.SetActive(false);

        Vector2 _tbOrigin = panelTopBar.anchoredPosition;
        Vector2 _bbOrigin = panelBottomBar.anchoredPosition;

        float startTime = Time.time;

        while (true)
        {
            float lerp = animationSpeed * (Time.time - startTime);

            panelTopBar.anchoredPosition = Vector2.Lerp(_tbOrigin, tbOrigin, lerp);
            panelBottomBar.anchoredPosition = Vector2.Lerp(_bbOrigin, bbOrigin, lerp);

            if (lerp >= 1f)
            {
                UIManager.Instance.eventSystem.SetActive(true);

                break;
            }

            yield return null;
        }
    }
}
