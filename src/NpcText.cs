/// <summary>
/// The tutorial companion's lines; names are "Tutorial/npc<name>" terms.
/// </summary>
public enum NpcText
{
	Welcome,
	Victory
}
