// Stand-in for Tilting Point's economy wrapper (not the SDK): each call makes a plain record of the
// currency change for the caller to keep.

namespace TiltingPoint
{
	public static class EconomyWrapper
	{
		public static CurrencyChange CreateSoftCurrency(string name, long amount)
		{
			return new CurrencyChange(name, amount);
		}

		public static CurrencyChange CreateHardCurrency(string name, long amount)
		{
			return new CurrencyChange(name, amount);
		}
	}

	public sealed class CurrencyChange
	{
		public readonly string Name;
		public readonly long Amount;

		internal CurrencyChange(string name, long amount)
		{
			Name = name;
			Amount = amount;
		}
	}
}
