/// <summary>
/// Value = index into TitleData.squadSettings.
/// </summary>
public enum UnitType
{
	suicideDrone,
	suicideSpider
}
