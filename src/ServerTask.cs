/// <summary>
/// Serializable task: type and target arrays, an id, and a reward as text.
/// </summary>
[System.Serializable]
public class ServerTask
{
	public string[] type;
	public int[] target;
	public int id;
	public string reward;
}
