// Stand-in for Tilting Point's economy wrapper (not the SDK): each call makes a plain record of the
// currency change and keeps it in EconomyWrapper.Calls so that it can be read back.
using System.Collections.Generic;

namespace TiltingPoint
{
	public static class EconomyWrapper
	{
		public static readonly List<CurrencyChange> Calls = new List<CurrencyChange>();

		public static CurrencyChange CreateSoftCurrency(string name, long amount)
		{
			return Record("soft", name, amount);
		}

		public static CurrencyChange CreateHardCurrency(string name, long amount)
		{
			return Record("hard", name, amount);
		}

		private static CurrencyChange Record(string kind, string name, long amount)
		{
			CurrencyChange change = new CurrencyChange(kind, name, amount);
			Calls.Add(change);
			return change;
		}
	}

	public sealed class CurrencyChange
	{
		public readonly string Kind;
		public readonly string Name;
		public readonly long Amount;

		internal CurrencyChange(string kind, string name, long amount)
		{
			Kind = kind;
			Name = name;
			Amount = amount;
		}
	}
}
