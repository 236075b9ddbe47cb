using System;

/// <summary>
/// The answer of the upgrade cloud scripts (startUpgrade, deliverUpgrade, metaTutorialStep).
/// </summary>
[Serializable]
public class UpgradeResponse
{
    public bool success;
    public PlayerVehicle upgradeObject;
    public CurrencyResponse virtualCurrency;
    public bool honorChanged;
    public GetHonorResponse honorResponse;
}
