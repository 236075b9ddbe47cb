// Stand-in for the Photon cloud's SQL lobby filter (not the service): the forms the game builds,
// column = | != | <= | >= a number or a "quoted" string (""-escaped), AND, OR and parentheses, over
// the lobby columns C0..C9. A missing property is NULL and matches nothing; numbers sort before text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

static class SqlLobbyFilter
{
	static readonly Regex token = new Regex("\\G\\s*(\"(?:[^\"]|\"\")*\"|[()]|!=|<=|>=|=|-?\\d+(?:\\.\\d+)?|[A-Za-z_]\\w*)");
	static readonly Regex column = new Regex("^[Cc][0-9]$");

	// Throws FormatException for a filter the lobby would reject.
	internal static Func<Room, bool> Parse(string sql)
	{
		if (string.IsNullOrWhiteSpace(sql)) return r => true;
		var tokens = new List<string>();
		int at = 0;
		for (Match m = token.Match(sql); m.Success; m = token.Match(sql, at))
		{
			tokens.Add(m.Groups[1].Value);
			at = m.Index + m.Length;
		}
		if (sql.Substring(at).Trim().Length > 0) throw new FormatException("unrecognized token: \"" + sql.Substring(at).Trim() + "\"");
		var parser = new Parser { tokens = tokens };
		Func<Room, bool> filter = parser.Or();
		if (parser.pos < tokens.Count) throw new FormatException("near \"" + tokens[parser.pos] + "\": syntax error");
		return filter;
	}

	class Parser
	{
		internal List<string> tokens;
		internal int pos;

		bool Accept(string word)
		{
			if (pos >= tokens.Count || !string.Equals(tokens[pos], word, StringComparison.OrdinalIgnoreCase)) return false;
			pos++;
			return true;
		}

		string Next()
		{
			if (pos >= tokens.Count) throw new FormatException("incomplete input");
			return tokens[pos++];
		}

		internal Func<Room, bool> Or()
		{
			Func<Room, bool> left = And();
			while (Accept("OR"))
			{
				Func<Room, bool> a = left, b = And();
				left = r => a(r) || b(r);
			}
			return left;
		}

		Func<Room, bool> And()
		{
			Func<Room, bool> left = Comparison();
			while (Accept("AND"))
			{
				Func<Room, bool> a = left, b = Comparison();
				left = r => a(r) && b(r);
			}
			return left;
		}

		Func<Room, bool> Comparison()
		{
			if (Accept("("))
			{
				Func<Room, bool> inner = Or();
				if (!Accept(")")) throw new FormatException("near \"" + (pos < tokens.Count ? tokens[pos] : "end") + "\": syntax error");
				return inner;
			}
			string name = Next();
			if (!column.IsMatch(name)) throw new FormatException("no such column: " + name);
			string key = name.ToUpperInvariant();
			string op = Next();
			// Only these four operators parse here, so a filter using < or > is rejected by this
			// stub as a syntax error, while the lobby's SQL accepts both.
			if (op != "=" && op != "!=" && op != "<=" && op != ">=") throw new FormatException("near \"" + op + "\": syntax error");
			string literal = Next();
			object value;
			double number;
			if (literal.StartsWith("\"")) value = literal.Substring(1, literal.Length - 2).Replace("\"\"", "\"");
			else if (double.TryParse(literal, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) value = number;
			else throw new FormatException("near \"" + literal + "\": syntax error");
			return r => Compare(r.LobbyProperty(key), op, value);
		}
	}

	static bool Compare(object property, string op, object value)
	{
		if (property == null) return false;
		bool numeric = property is sbyte || property is byte || property is short || property is ushort || property is int
			|| property is uint || property is long || property is ulong || property is float || property is double;
		int c;
		if (numeric && value is double) c = Convert.ToDouble(property, CultureInfo.InvariantCulture).CompareTo((double)value);
		else if (!numeric && value is string) c = string.CompareOrdinal(property.ToString(), (string)value);
		else c = numeric ? -1 : 1;
		switch (op)
		{
			case "=": return c == 0;
			case "!=": return c != 0;
			case "<=": return c <= 0;
			default: return c >= 0;
		}
	}
}
