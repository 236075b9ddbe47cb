/*
 * Armory screen for the active vehicle, where the player picks an upgrade type, sees its stats and
 * starts, speeds up or collects the upgrade. OnEnable loads the vehicle's name and stat bounds,
 * picks the upgrade in progress if there is one, and calls OnSelectUpgrade. OnSelectUpgrade
 * refreshes the 3D preview, the action button, the stat bars, the button highlight and the camera.
 * OnBuyUpgrade and OnDeliverUpgrade send PlayFab cloud script requests; on success they copy the
 * returned vehicle data and currencies into MyProfile and redraw through the same refresh methods.
 * The action button's state set by UpdateButtonDesc decides which branch a press reaches.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using I2.Loc;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using TiltingPoint;
using UnityEngine;
using UnityEngine.UI;

public class UIArmory : UIScrollRectController
{
    /// <summary>
    /// Set in Awake so other screens can reach this one.
    /// </summary>
    public static UIArmory Instance = null;

    /// <summary>
    /// Numeric form of the selected upgrade type, used as the index for visual upgrades and camera
    /// targets.
    /// </summary>
    public int SelectedUpgradeId
    {
        get { return (int)selectedUpgradeType; }
    }

    [Header("Armory")]
    [SerializeField]
    private UIArmoryButtons armoryButtons;
    [SerializeField]
    private Text vehicleName;
    [SerializeField]
    private GameObject upgradeCompleteVfx;
    [SerializeField]
    private UIUpgradeCheatButton cheatBtn;
    [SerializeField]
    private GameObject buyBtnCta;

    /// <summary>
    /// Kept across enables; OnEnable overrides it only while the vehicle has an upgrade in
    /// progress, otherwise the last choice stays selected.
    /// </summary>
    private UpgradeType selectedUpgradeType;

    /// <summary>
    /// Collected with inactive children included, so hidden buttons still get their highlight
    /// updated.
    /// </summary>
    private UIUpgradeInfo[] upgradeButtons;
    private UIStatInfo[] stats;
    /// <summary>
    /// Loaded in OnEnable and read by UpdateStats as the range for each stat bar.
    /// </summary>
    private UIStats vehicleMaxStats;
    private UIStats vehicleMinStats;

    private UIStrength strength;

    private void Awake()
    {
        Instance = this;
        // Only stat rows active at Awake are collected; rows enabled later are not updated.
        stats = GetComponentsInChildren<UIStatInfo>();
        upgradeButtons = GetComponentsInChildren<UIUpgradeInfo>(true);
        strength = GetComponentInChildren<UIStrength>(true);

        // The completion effect stays hidden until ShowVfx.
        upgradeCompleteVfx.SetActive(false);
    }

    private void OnEnable()
    {
        vehicleName.text = I2.Loc.LocalizationManager.GetTermTranslation("Vehicle/" + Catalog.Instance.GetVehicleName((int)MyProfile.Instance.profile.activeVehicle).ToLower());
        // Bounds must be loaded before OnSelectUpgrade below, since UpdateStats reads them.
        vehicleMaxStats = Catalog.Instance.GetVehicleMaxStats(MyProfile.Instance.profile.activeVehicle);
        vehicleMinStats = Catalog.Instance.GetVehicleMinStats(MyProfile.Instance.profile.activeVehicle);

        ObscuredPlayerVehicle vehicle = MyProfile.Instance.profile.GetVehicleData();
        if (vehicle.currentUpgrade != UpgradeType.none)
        {
            selectedUpgradeType = vehicle.currentUpgrade;
        }

        OnSelectUpgrade(selectedUpgradeType);

        ShowEquippedVisualUpgrades();
    }

    /// <summary>
    /// On resume the whole screen is rebuilt through OnEnable, so timers and button state match the
    /// profile again.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            OnEnable();
        }
    }
        
    private void ShowVfx()
    {
        upgradeCompleteVfx.SetActive(true);
        upgradeCompleteVfx.GetComponent<UIUpgradeCompleteVfx>().UpdateVfx(selectedUpgradeType);
        // Invoked by method name after 1.65 s; renaming DeactivateVfx would stop the effect from
        // hiding.
        Invoke("DeactivateVfx", 1.65f);
    }

    private void DeactivateVfx()
    {
        upgradeCompleteVfx.SetActive(false);
    }

    /// <summary>
    /// Each stat row gets the upgraded value, the base value without upgrades, and the vehicle's
    /// max and min. Rows of any other StatType are left unchanged. Combat strength is computed from
    /// the upgraded stats.
    /// </summary>
    private void UpdateStats()
    {
        UIStats vehicleNoUpgrades = Catalog.Instance.GetVehicleStats((int)MyProfile.Instance.profile.activeVehicle);
        UIStats vehicleStats = Catalog.Instance.GetVehicleStats((int)MyProfile.Instance.profile.activeVehicle, selectedUpgradeType);

        for (int i = 0; i < stats.Length; i++)
        {
            switch (stats[i].type)
            {
                case StatType.Armor:
                    stats[i].SetValues(vehicleStats.armor, vehicleNoUpgrades.armor, vehicleMaxStats.armor, vehicleMinStats.armor);
                    break;
                case StatType.Movement:
                    stats[i].SetValues(vehicleStats.movement, vehicleNoUpgrades.movement, vehicleMaxStats.movement, vehicleMinStats.movement);
                    break;
                case StatType.Attack:
                    stats[i].SetValues(vehicleStats.attack, vehicleNoUpgrades.attack, vehicleMaxStats.attack, vehicleMinStats.attack);
                    break;
                case StatType.FireSpeed:
                    stats[i].SetValues(vehicleStats.fireSpeed, vehicleNoUpgrades.fireSpeed, vehicleMaxStats.fireSpeed, vehicleMinStats.fireSpeed);
                    break;
                default:
                    break;
            }
        }

        strength.SetStrength(MyProfile.Instance.GetCombatStrength(vehicleStats));
    }

    private void ShowEquippedVisualUpgrades()
    {
        if (VisualUpgrades.Instance)
        {
            // One fewer than the number of UpgradeType values, so with five values the loop covers
            // casts 0 to 3 and leaves out one value.
            int upgrades = System.Enum.GetValues(typeof(UpgradeType)).Length - 1;
            for (int i = 0; i < upgrades; i++)
            {
                int lvl = MyProfile.Instance.profile.GetUpgradeLevel((UpgradeType)i);
                VisualUpgrades.Instance.ShowUpgradesUpToMaxLvl(i, lvl);
            }
        }
    }

    /// <summary>
    /// With preview, shows the part for the current level. Otherwise, after a delivery, it first
    /// completes level lvl-1 and then previews lvl. At level 0 there is nothing to complete.
    /// </summary>
    private void UpdateVisualUpgrades(bool preview)
    {
        int lvl = MyProfile.Instance.profile.GetUpgradeLevel(selectedUpgradeType);
        if (VisualUpgrades.Instance)
        {
            if (preview)
            {
                VisualUpgrades.Instance.PreviewUpgradeLvl((int)selectedUpgradeType, lvl);
            }
            else
            {
                if (lvl > 0)
                {
                    VisualUpgrades.Instance.CompleteUpgradeLvl((int)selectedUpgradeType, lvl-1);
                }
                VisualUpgrades.Instance.PreviewUpgradeLvl((int)selectedUpgradeType, lvl);
            }
        }
    }

    /// <summary>
    /// Does nothing if no camera controller exists; otherwise aims the camera at the selected
    /// upgrade's part for its current level.
    /// </summary>
    private void FocusOnVisualUpgrade()
    {
        if (UICameraController.Instance != null)
        {
            int lvl = MyProfile.Instance.profile.GetUpgradeLevel((UpgradeType)SelectedUpgradeId);
            UICameraController.Instance.SetInterpolationTarget(SelectedUpgradeId, lvl);
        }
    }

    /// <summary>
    /// Sets the action button to one of three states: max level, upgrade running, or buy. lvl
    /// becomes the next level unless the cap is reached: with lvl 3 and a cap of 10 the button
    /// shows level 4; at lvl 10 it stays 10 and shows MaxLevel.
    /// </summary>
    public void UpdateButtonDesc()
    {
        bool isMaxLevel = false;
        int lvl = MyProfile.Instance.profile.GetUpgradeLevel(selectedUpgradeType);
        int vip = (int)MyProfile.Instance.profile.GetVehicleUpgradeVipLevel();
        if (lvl < Catalog.Instance.GetVehicleMaxLevelUpgrade(-1))
        {
            lvl++;
        }
        else
        {
            isMaxLevel = true;
        }

        armoryButtons.SetSelectedLevel(lvl);
        armoryButtons.SetUpgradeName(selectedUpgradeType, lvl, vip);
        if (isMaxLevel)
        {
            armoryButtons.ShowButton(ArmoryButtonType.MaxLevel);
        }
        else if (MyProfile.Instance.profile.IsUpgrading(selectedUpgradeType))
        {
            // Remaining time is the upgrade's end time minus the server timestamp; a value of zero
            // or less means it has finished and only needs collecting.
            long timeLeft = (long)(MyProfile.Instance.profile.GetCurrentUpgradeTime() - MyProfile.Instance.playfabTimestamp);
            if (timeLeft > 0)
            { 
                armoryButtons.ShowButton(ArmoryButtonType.Accelerate);
                armoryButtons.SetPrice(ArmoryButtonType.Accelerate, Catalog.Instance.GetUpgradeDeliverPrice((ulong)timeLeft, lvl));
                armoryButtons.SetTimer((ulong)timeLeft);
                armoryButtons.HideHelpInfoButton();

                // Requesting help needs a legion (legionId not the string "null"), at least
                // minimumUpgradeTime times 1000 remaining, and no open help request for this
                // vehicle. Otherwise the request button is hidden and the info button is shown
                // only while a request is open.
                if (MyProfile.Instance && MyProfile.Instance.profile.legionId != "null" && timeLeft >= TitleData.minimumUpgradeTime * 1000 && !UIChat.Instance.HasActiveHelpRequestForVehicle((int)MyProfile.Instance.profile.activeVehicle))
                {
                    armoryButtons.SetHelpButton((int)MyProfile.Instance.profile.activeVehicle);
                }
                else
                {
                    armoryButtons.HideRequestHelp();

                    if (UIChat.Instance.HasActiveHelpRequestForVehicle((int)MyProfile.Instance.profile.activeVehicle))
                    {
                        armoryButtons.ShowHelpInfoButton();
                    }
                }
            }
            else
            {
                armoryButtons.ShowButton(ArmoryButtonType.Deliver);
            }
            
            // The buy call-to-action is hidden whenever an upgrade is running.
            if(buyBtnCta)
                buyBtnCta.SetActive(false);
        }
        else
        {
            armoryButtons.ShowButton(ArmoryButtonType.Buy);
            armoryButtons.SetPrice(ArmoryButtonType.Buy, Catalog.Instance.GetUpgradePrice(selectedUpgradeType, lvl));
            ObscuredPlayerVehicle vehicle = MyProfile.Instance.profile.GetVehicleData();
            int vehUpgradelvl = vehicle.GetUpgradeLevel(selectedUpgradeType);
            // Affordability uses the vehicle's own level plus one, the same next level whose price
            // is shown above.
            bool canAfford = MyProfile.Instance.profile.money >= (ulong)((int)Catalog.Instance.GetUpgradePrice(selectedUpgradeType, vehUpgradelvl + 1).price);

            if (buyBtnCta)
                buyBtnCta.SetActive(canAfford);
        }
    }

    /// <summary>
    /// The order matters: the type is stored first because every refresh below reads
    /// selectedUpgradeType.
    /// </summary>
    public void OnSelectUpgrade(UpgradeType type)
    {
        selectedUpgradeType = type;
        
        UpdateVisualUpgrades(true);
        UpdateButtonDesc();
        UpdateStats();

        for (int i = 0; i < upgradeButtons.Length; i++)
        {
            if (upgradeButtons[i].type == type)
            {
                upgradeButtons[i].Selected(true);
            }
            else
            {
                upgradeButtons[i].Selected(false);
            }
        }

        FocusOnVisualUpgrade();
    }

    public void FocusOnCurrentUpgrade()
    {
        // Upgrade types up to mobility are scanned; if more than one were upgrading, the last match would
        // stay selected.
        for (int i = 0; i <= (int)UpgradeType.mobility; i++)
        {
            if (MyProfile.Instance.profile.IsUpgrading((UpgradeType)i))
            {
                OnSelectUpgrade((UpgradeType)i);
            }
        }
    }

    /// <summary>
    /// With no upgrade running, a press starts one, either as a tutorial step or by paying soft
    /// currency. With another type running, it shows a wait popup and selects that type. With the
    /// selected type running, it pays diamonds to finish it now.
    /// </summary>
    public void OnBuyUpgrade()
    {
        SoundManager.Instance.Play(SoundName.button_click);

        UpgradeType currentUp = MyProfile.Instance.profile.GetCurrentUpgradeType();
        if (currentUp == UpgradeType.none)
        {
            SoundManager.Instance.Play(SoundName.armory_upgrade);

            // During the buyMining tutorial step the server performs the upgrade through
            // metaTutorialStep, with no price check on the client. It is sent the next step number
            // and the vehicle id padded to three digits, so vehicle 7 becomes "v007".
            if (MyProfile.Instance && MyProfile.Instance.profile.tutorialStep == TutorialStep.buyMining)
            {
                ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest();
                MyProfile.SetCloudScriptRevision(ref request);
                request.FunctionName = "metaTutorialStep";
                request.FunctionParameter = new Dictionary<string, string>() { { "step", ((int)MyProfile.Instance.profile.tutorialStep + 1).ToString() }, { "id", "v" + MyProfile.Instance.profile.activeVehicle.ToString("000") }, { "testing", Catalog.Instance.IsTesting.ToString() } };
                UIManager.Instance.ShowWaitingOverlay();
                PlayFabClientAPI.ExecuteCloudScript(
                    request,
                    (result) =>
                    {
                        // The waiting flag is cleared in both the success and error callbacks so
                        // the wait ends either way; a null FunctionResult changes nothing else.
                        MyProfile.Instance.waiting = false;
                        if (result.FunctionResult != null)
                        {
                            UpgradeResponse response = JsonUtility.FromJson<UpgradeResponse>(result.FunctionResult.ToString());
                            if (response.success)
                            {
                                MyProfile.Instance.profile.UpdateVehicleData(response.upgradeObject);
                                UITopBar.Instance.UpdateInfo();
                                UpdateVisualUpgrades(true);
                                FocusOnVisualUpgrade();
                                UpdateButtonDesc();

                                // A successful tutorial upgrade moves the tutorial to buyUpgrade;
                                // a diamond reward is shown only when the returned diamond count
                                // is above zero.
                                MyProfile.Instance.profile.tutorialStep = TutorialStep.buyUpgrade;
                                if (response.virtualCurrency.dm > 0)
                                {
                                    MyProfile.Instance.profile.diamond = response.virtualCurrency.dm;
                                    UITopBar.Instance.UpdateInfo();
                                    UIRewardPopup.Push(RewardType.Diamonds, "1 " + I2.Loc.LocalizationManager.GetTermTranslation("Diamond"));
                                    UITutorialManager.Instance.showRewardPopup = true;
                                }

                                MyAnalytics.TrackFtueMetaGame(11, "buy_upgrade");
                            }

                            NotificationMgr.Instance.AskPermission(true);
                            UIAlertManager.Instance.UpdateStatus(AlertCatergory.mainmenu_armory);
                        }
                    },
                    (error) =>
                    {
                        MyProfile.Instance.waiting = false;
                        ConnectionStatus.Instance.ShowDebugPopup(error.ErrorMessage);
                    });
            }
            else
            {
                // Price of the next level of the selected type; if it exceeds the player's money,
                // store tab 2 opens instead of a request.
                ulong price = (ulong)((int)Catalog.Instance.GetUpgradePrice(selectedUpgradeType, MyProfile.Instance.profile.GetUpgradeLevel(selectedUpgradeType) + 1).price);
                if (price > MyProfile.Instance.profile.money)
                {
                    UIManager.Instance.ShowScreen(ScreenType.Store);
                    UIStore.Instance.ShowScreen(2, false);

                    MyAnalytics.TrackIAPStoreOpen("buy_upgrade_sc");
                }
                else
                {
                    ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest();
                    MyProfile.SetCloudScriptRevision(ref request);
                    request.FunctionName = "startUpgrade";
                    request.FunctionParameter = new Dictionary<string, string>() { {"type", selectedUpgradeType.ToString() }, { "vehicleId", "v" + MyProfile.Instance.profile.activeVehicle.ToString("000") }, { "testing", Catalog.Instance.IsTesting.ToString()} };
                    UIManager.Instance.ShowWaitingOverlay();
                    PlayFabClientAPI.ExecuteCloudScript(
                        request,
                        (result) =>
                        {
                            MyProfile.Instance.waiting = false;
                            if (result.FunctionResult != null)
                            {
                                UpgradeResponse response = JsonUtility.FromJson<UpgradeResponse>(result.FunctionResult.ToString());
                                if (response.success)
                                {
                                    MyAnalytics.economicChange.Clear();
                                    MyAnalytics.economicChange.Add(EconomyWrapper.CreateSoftCurrency("cash", -((long)price)));
                                    MyAnalytics.dic.Clear();
                                    // The language is switched to English only long enough to read
                                    // the vehicle's English name for analytics, then restored.
                                    string language = I2.Loc.LocalizationManager.CurrentLanguage;
                                    I2.Loc.LocalizationManager.CurrentLanguage = "English";
                                    MyAnalytics.dic.Add("vehicle", I2.Loc.LocalizationManager.GetTermTranslation("Vehicle/" + Catalog.Instance.GetVehicleName((int)MyProfile.Instance.profile.activeVehicle).ToLower()));
                                    I2.Loc.LocalizationManager.CurrentLanguage = language;
                                    // The level is read before UpdateVehicleData below, so it is
                                    // the level held before the server response is applied.
                                    MyAnalytics.TrackBuyUpgrade(MyAnalytics.economicChange, selectedUpgradeType.ToString() + "_" + MyProfile.Instance.profile.GetUpgradeLevel(selectedUpgradeType).ToString(), "ui_armory", MyAnalytics.dic);

                                    MyProfile.Instance.profile.UpdateVehicleData(response.upgradeObject);
                                    // Money and diamonds are replaced with the server's values,
                                    // not adjusted on the client.
                                    MyProfile.Instance.profile.money = response.virtualCurrency.mn;
                                    MyProfile.Instance.profile.diamond = response.virtualCurrency.dm;
                                    UITopBar.Instance.UpdateInfo();
                                    UpdateVisualUpgrades(true);
                                    FocusOnVisualUpgrade();
                                    UpdateButtonDesc();

                                    NotificationMgr.Instance.AskPermission(false);
                                }

                                UIAlertManager.Instance.UpdateStatus(AlertCatergory.mainmenu_armory);
                            }
                        },
                        (error) =>
                        {
                            MyProfile.Instance.waiting = false;
                            ConnectionStatus.Instance.ShowDebugPopup(error.ErrorMessage);
                        });
                }
            }
        }
        else
        {
            // Another type is upgrading: the player is told to wait and the selection jumps to the
            // running type.
            if (currentUp != selectedUpgradeType)
            {
                UIPopupManager.Instance.ShowPopup(PopupType.WaitForUpgrade);
            }

            if (currentUp != selectedUpgradeType && currentUp != UpgradeType.none)
            {
                selectedUpgradeType = currentUp;
                OnSelectUpgrade(selectedUpgradeType);
            }
            else
            {
                long timeLeft = (long)(MyProfile.Instance.profile.GetCurrentUpgradeTime() - MyProfile.Instance.playfabTimestamp);
                if (timeLeft > 0)
                {
                    // The price to finish now depends on the remaining time and the next level; if
                    // it exceeds the player's diamonds, store tab 1 opens.
                    ulong price = (ulong)((int)Catalog.Instance.GetUpgradeDeliverPrice((ulong)timeLeft, MyProfile.Instance.profile.GetUpgradeLevel(selectedUpgradeType) + 1).price);
                    if (price > MyProfile.Instance.profile.diamond)
                    {
                        UIManager.Instance.ShowScreen(ScreenType.Store);
                        UIStore.Instance.ShowScreen(1, false);

                        MyAnalytics.TrackIAPStoreOpen("buy_upgrade_delivery_hc");
                    }
                    else
                    {
                        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest();
                        MyProfile.SetCloudScriptRevision(ref request);
                        request.FunctionName = "deliverUpgrade";
                        // force true asks the server to finish an upgrade that is still running;
                        // OnDeliverUpgrade sends false once the timer is done.
                        request.FunctionParameter = new Dictionary<string, string>() { { "vehicleId", "v" + MyProfile.Instance.profile.activeVehicle.ToString("000") }, { "force", true.ToString() } };
                        UIManager.Instance.ShowWaitingOverlay();
                        PlayFabClientAPI.ExecuteCloudScript(
                            request,
                            (result) =>
                            {
                                MyProfile.Instance.waiting = false;
                                if (result.FunctionResult != null)
                                {
                                    UpgradeResponse response = JsonUtility.FromJson<UpgradeResponse>(result.FunctionResult.ToString());
                                    if (response.success)
                                    {
                                        MyProfile.Instance.profile.UpdateVehicleData(response.upgradeObject);
                                        MyProfile.Instance.profile.money = response.virtualCurrency.mn;
                                        MyProfile.Instance.profile.diamond = response.virtualCurrency.dm;
                                        UITopBar.Instance.UpdateInfo();
                                        // False completes the just-finished level before
                                        // previewing the next one.
                                        UpdateVisualUpgrades(false);
                                        FocusOnVisualUpgrade();
                                        UpdateButtonDesc();
                                        ShowVfx();

                                        UIChat.Instance.BoughtDeliverNow((int)MyProfile.Instance.profile.activeVehicle);
                                        UpdateStats();
                                        if (response.honorChanged && MyProfile.Instance)
                                        {
                                            MyProfile.Instance.GetHonorFromJSON(response.honorResponse);
                                        }

                                        // The first delivery during the buyUpgrade step ends the
                                        // first-time tutorial and is tracked as that; later
                                        // deliveries are tracked as diamond spends with speed_up
                                        // "yes".
                                        if (MyProfile.Instance.profile.tutorialStep == TutorialStep.buyUpgrade)
                                        {
                                            MyAnalytics.TrackFtueMetaGame(12, "deliver_upgrade");
                                            MyAnalytics.TrackFtueCompleted();

                                            MyProfile.Instance.profile.tutorialStep = TutorialStep.buyDeliver;
                                        }
                                        else // analytics
                                        {
                                            MyAnalytics.economicChange.Clear();
                                            MyAnalytics.economicChange.Add(EconomyWrapper.CreateHardCurrency("gold", -((long)price)));
                                            MyAnalytics.dic.Clear();
                                            string language = I2.Loc.LocalizationManager.CurrentLanguage;
                                            I2.Loc.LocalizationManager.CurrentLanguage = "English";
                                            MyAnalytics.dic.Add("vehicle", I2.Loc.LocalizationManager.GetTermTranslation("Vehicle/" + Catalog.Instance.GetVehicleName((int)MyProfile.Instance.profile.activeVehicle).ToLower()));
                                            I2.Loc.LocalizationManager.CurrentLanguage = language;
                                            MyAnalytics.dic.Add("speed_up", "yes");
                                            MyAnalytics.TrackDeliverUpgrade(MyAnalytics.economicChange, selectedUpgradeType.ToString() + "_" + MyProfile.Instance.profile.GetUpgradeLevel(selectedUpgradeType).ToString(), "ui_armory", MyAnalytics.dic);
                                        }
                                    }

                                    UIAlertManager.Instance.UpdateStatus(AlertCatergory.mainmenu_armory);
                                }
                            },
                            (error) =>
                            {
                                MyProfile.Instance.waiting = false;
                                ConnectionStatus.Instance.ShowDebugPopup(error.ErrorMessage);
                            });
                    }
                }
            }
        }
    }

    public void OnCheatUpgrade(string type)
    {
    }

    /// <summary>
    /// Collects an upgrade whose timer has run out, at no cost. While time remains, a press only
    /// plays the click sound.
    /// </summary>
    public void OnDeliverUpgrade()
    {
        SoundManager.Instance.Play(SoundName.button_click);

        long timeLeft = (long)(MyProfile.Instance.profile.GetCurrentUpgradeTime() - MyProfile.Instance.playfabTimestamp);
        if (timeLeft <= 0)
        {
            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest();
            MyProfile.SetCloudScriptRevision(ref request);
            request.FunctionName = "deliverUpgrade";
            request.FunctionParameter = new Dictionary<string, string>() { { "vehicleId", "v" + MyProfile.Instance.profile.activeVehicle.ToString("000") }, { "force", false.ToString() } };
            UIManager.Instance.ShowWaitingOverlay();
            PlayFabClientAPI.ExecuteCloudScript(
                request,
                (result) =>
                {
                    MyProfile.Instance.waiting = false;
                    if (result.FunctionResult != null)
                    {
                        UpgradeResponse response = JsonUtility.FromJson<UpgradeResponse>(result.FunctionResult.ToString());
                        if (response.success)
                        {
                            // Unlike the paid delivery, currencies and the top bar are not
                            // refreshed here, because the server response is used only for vehicle
                            // data and honor.
                            MyProfile.Instance.profile.UpdateVehicleData(response.upgradeObject);
                            UpdateVisualUpgrades(false);
                            UpdateButtonDesc();
                            UpdateStats();
                            if (response.honorChanged && MyProfile.Instance)
                            {
                                MyProfile.Instance.GetHonorFromJSON(response.honorResponse);
                            }
                            ShowVfx();

                            if (MyProfile.Instance.profile.tutorialStep == TutorialStep.buyUpgrade)
                            {
                                MyAnalytics.TrackFtueMetaGame(12, "deliver_upgrade");
                                MyAnalytics.TrackFtueCompleted();

                                MyProfile.Instance.profile.tutorialStep = TutorialStep.buyDeliver;
                            }
                            else // analytics
                            {
                                MyAnalytics.economicChange.Clear();
                                // Tracked as a zero-gold delivery with speed_up "no", which tells
                                // it apart from the paid path.
                                MyAnalytics.economicChange.Add(EconomyWrapper.CreateHardCurrency("gold", 0));
                                MyAnalytics.dic.Clear();
                                string language = I2.Loc.LocalizationManager.CurrentLanguage;
                                I2.Loc.LocalizationManager.CurrentLanguage = "English";
                                MyAnalytics.dic.Add("vehicle", I2.Loc.LocalizationManager.GetTermTranslation("Vehicle/" + Catalog.Instance.GetVehicleName((int)MyProfile.Instance.profile.activeVehicle).ToLower()));
                                I2.Loc.LocalizationManager.CurrentLanguage = language;
                                MyAnalytics.dic.Add("speed_up", "no");
                                MyAnalytics.TrackDeliverUpgrade(MyAnalytics.economicChange, selectedUpgradeType.ToString() + "_" + MyProfile.Instance.profile.GetUpgradeLevel(selectedUpgradeType).ToString(), "ui_armory", MyAnalytics.dic);
                            }
                        }

                        UIAlertManager.Instance.UpdateStatus(AlertCatergory.mainmenu_armory);
                    }
                },
                (error) =>
                {
                    MyProfile.Instance.waiting = false;
                    ConnectionStatus.Instance.ShowDebugPopup(error.ErrorMessage);
                });
        }
    }
}
