public enum PropState
{
}
