/*
 * Parses expression text into a tree of sums of products over literals and variables. FromString
 * cuts the text at top-level operators into parts, each tagged with the operator before it, and
 * parses each part alone, bracketed ones recursively. It then folds the parts into a SumExpr of
 * MltExpr terms and drops one-item levels.
 */
using System.Collections.Generic;
using System.Linq;
using ExprParser_implementation______;

namespace ExprParser
{
	public enum ArithOp
	{
		none, plus, minus, mlt, divide
	}

	///Parse tree of an expression
	public abstract class Expr
	{
		///Parses numbers, "strings", variables, + - * / and brackets
		public static Expr FromString(string text)
		{
			text = text.Trim();
			// Positions are 1-based: Counter.Value is the character being read and curr is the
			// part being built; a leading sign becomes the first part's operator and is skipped.
			var rec = new CoordRecorder();
			rec.Counter = new IndexHolder(1);
			rec.Coords = new List<ExprCoord>();
			rec.curr.StartIndex = 1;
			if (text.StartsWith("-") || text.StartsWith("+"))
			{
				rec.curr.Operation = text[0] == '-' ? ArithOp.minus : ArithOp.plus;
				rec.Counter.Value = rec.curr.StartIndex = 2;
			}
			var in_str = false;
			var depth = 0;
			while (rec.Counter.Value <= text.Length)
			{
				var ch = text[rec.Counter.Value - 1];
				// IndexOf plus one maps + - * / to 1 to 4, the values of plus, minus, mlt and
				// divide; any other character gives 0.
				var op = "+-*/".IndexOf(ch) + 1;
				if (ExprParser_implementation______.ExprParser_implementation______.IsOutside(ch, ref in_str, ref depth) && op != 0)
					rec.CommitCurrent((ArithOp)op);
				else
					++rec.Counter.Value;
			}
			// Ends the last part at the text's end; empty text yields one empty part, which
			// GetSimpleExpr rejects.
			rec.CommitCurrent(ArithOp.none);
			var parts = rec.Coords.Select(new SimpleExprSource(text).CreateOpExpr).ToList();

			var sum = new SumExpr();
			MltExpr term = null;
			// Example "(x+1)*2": the parts (none, "x+1") and (mlt, 2) make one term of two
			// factors, and that term is returned alone because the sum has one positive term.
			foreach (var p in parts)
				if (p.Item1 == ArithOp.mlt) term.pos.Add(p.Item2);
				else if (p.Item1 == ArithOp.divide) term.neg.Add(p.Item2);
				else
				{
					term = new MltExpr();
					term.pos.Add(p.Item2);
					(p.Item1 == ArithOp.minus ? sum.neg : sum.pos).Add(term);
				}
			sum.pos = sum.pos.Select(MltExpr.Simplest).ToList();
			sum.neg = sum.neg.Select(MltExpr.Simplest).ToList();
			return sum.pos.Count == 1 && sum.neg.Count == 0 ? sum.pos[0] : sum;
		}
	}

	public sealed class NumLiteralExpr : Expr
	{
		public double val;
		public NumLiteralExpr(double val)
		{
			this.val = val;
		}
	}

	public sealed class StrLiteralExpr : Expr
	{
		public string val;
		public StrLiteralExpr(string val)
		{
			this.val = val;
		}
	}

	public sealed class VarExpr : Expr
	{
		public string name;
		public VarExpr(string name)
		{
			this.name = name;
		}
	}

	///Positive terms minus negative ones
	public sealed class SumExpr : Expr
	{
		public List<Expr> pos = new List<Expr>();
		public List<Expr> neg = new List<Expr>();
	}

	///Positive factors over negative ones
	public sealed class MltExpr : Expr
	{
		public List<Expr> pos = new List<Expr>();
		public List<Expr> neg = new List<Expr>();

		///A product of one factor is that factor
		public static Expr Simplest(Expr e)
		{
			var m = (MltExpr)e;
			return m.pos.Count == 1 && m.neg.Count == 0 ? m.pos[0] : m;
		}
	}
}
