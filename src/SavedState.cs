/// <summary>
/// A vehicle's state as NetworkManager keeps it by id.
/// </summary>
public struct SavedState
{
}
