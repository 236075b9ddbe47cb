/// <summary>
/// Options to reference the servers / regions for Photon Cloud matchmaking, by Code or ToString().
/// </summary>
public enum CloudRegionCode
{
    /// <summary>Europe.</summary>
    eu = 0,
    /// <summary>USA, East Coast.</summary>
    us = 1,
    /// <summary>Asia.</summary>
    asia = 2,
    /// <summary>Japan.</summary>
    jp = 3,
    /// <summary>Australia.</summary>
    au = 5,
    /// <summary>USA, West Coast.</summary>
    usw = 6,
    /// <summary>South America.</summary>
    sa = 7,
    /// <summary>Canada, East.</summary>
    cae = 8,
    /// <summary>South Korea.</summary>
    kr = 9,
    /// <summary>India.</summary>
    @in = 10,
    /// <summary>Default/Unset value.</summary>
    none = 4
}


/// <summary>
/// Options to select server-regions for the Photon Cloud or multi-region usage.
/// </summary>
[System.Flags]
public enum CloudRegionFlag
{
    /// <summary>Europe.</summary>
    eu = 1 << 0,
    /// <summary>USA, East Coast.</summary>
    us = 1 << 1,
    /// <summary>Asia.</summary>
    asia = 1 << 2,
    /// <summary>Japan.</summary>
    jp = 1 << 3,
    /// <summary>Australia.</summary>
    au = 1 << 4,
    /// <summary>USA, West Coast.</summary>
    usw = 1 << 5,
    /// <summary>South America.</summary>
    sa = 1 << 6,
    /// <summary>Canada, East.</summary>
    cae = 1 << 7,
    /// <summary>South Korea.</summary>
    kr = 1 << 8,
    /// <summary>India.</summary>
    @in = 1 << 9
}
