public enum NpcText
{
}
