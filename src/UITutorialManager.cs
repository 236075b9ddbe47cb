using UnityEngine;

/// <summary>
/// The hangar's tutorial: a reward earned on a step is shown in the reward popup on the next frame.
/// </summary>
public class UITutorialManager : MonoBehaviour
{
    public static UITutorialManager Instance;

    [HideInInspector] public bool showRewardPopup;

    [SerializeField] private GameObject rewardPopup;

    void Awake()
    {
        Instance = this;
    }

    void Update()
    {
        if (showRewardPopup)
        {
            showRewardPopup = false;
            rewardPopup.SetActive(true);
        }
    }
}
