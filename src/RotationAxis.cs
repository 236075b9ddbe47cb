/// <summary>
/// The axis to rotate about: x, y or z.
/// </summary>
public enum RotationAxis
{
	x,
	y,
	z
}
