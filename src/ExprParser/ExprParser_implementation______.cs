using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ExprParser;

namespace ExprParser_implementation______
{
	public static class ExprParser_implementation______
	{
		///Follows quotes and brackets through ch; true when ch itself stands outside both
		public static bool IsOutside(char ch, ref bool in_str, ref int depth)
		{
			// Quotes have no escape, so every '"' toggles. Quote and bracket characters themselves
			// never count as outside.
			if (ch == '"') in_str = !in_str;
			else if (in_str) return false;
			else if (ch == '(') ++depth;
			else if (ch == ')') --depth;
			else return depth == 0;
			return false;
		}

		///Splits s at sep outside quotes and brackets into at most count parts (-1: any number)
		public static string[] SmartSplit(string s, string sep, int count)
		{
			var res = new List<string>();
			var matcher = new PairCharMatcher();
			matcher.Strings = new StringPair(s, sep);
			var in_str = false;
			var depth = 0;
			var start = 1;
			for (int i = 1; i <= s.Length; ++i)
			{
				matcher.Offset = i;
				// count caps the parts: with 2, only the first outside sep splits. With -1 or 0,
				// res.Count + 1 never equals count, so every sep splits.
				if (IsOutside(s[i - 1], ref in_str, ref depth) && res.Count + 1 != count && i + sep.Length - 1 <= s.Length
					&& Enumerable.Range(1, sep.Length).All(matcher.MatchesAt))
				{
					res.Add(s.Substring(start - 1, i - start));
					start = i + sep.Length;
					// The loop's ++i lands on start, past the separator. For example, "a,b" with
					// "," yields "a" at i = 2 and resumes at 3.
					i = start - 1;
				}
			}
			res.Add(s.Substring(start - 1));
			return res.ToArray();
		}

		///The part of text at coord: (expression), "string", number or variable name
		public static Expr GetSimpleExpr(string text, ExprCoord coord)
		{
			var s = text.Substring(coord.StartIndex - 1, coord.EndIndex - coord.StartIndex + 1).Trim();
			double d;
			if (s.Length >= 2 && s[0] == '(' && s[s.Length - 1] == ')') return Expr.FromString(s.Substring(1, s.Length - 2));
			if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') return new StrLiteralExpr(s.Substring(1, s.Length - 2));
			// Invariant culture makes "1.5" and "2e3" parse the same under any locale.
			if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return new NumLiteralExpr(d);
			// This runs after the number test, so "12" is a number and "x1" is a variable. An
			// empty operand, as in "a+", falls through to the exception.
			if (s != "" && s.All(c => char.IsLetterOrDigit(c) || c == '_')) return new VarExpr(s);
			throw new ExprParseException(s, text);
		}
	}

	///Variables known from outside as strings (gsvn) and numbers (gnvn)
	public class VarNameFilter
	{
		public HashSet<string> gsvn;
		public HashSet<string> gnvn;
		public VarNameFilter(HashSet<string> gsvn, HashSet<string> gnvn)
		{
			this.gsvn = gsvn;
			this.gnvn = gnvn;
		}
		public bool IsStrVar(string vn)
		{
			return gsvn.Contains(vn);
		}
		public bool IsNumVar(string vn)
		{
			return gnvn.Contains(vn);
		}
	}
}
