public enum Track
{
	end
}
