/*
 * Concrete nodes: number, string and null literals, numeric sums and products, a sum whose type is
 * settled at run time, and wrappers that force a value to a number or a string. Each Compute reads
 * its subs' res, so they must be computed first. Each Simplified swaps a node for a more tightly
 * typed one once the optimized subs allow it.
 */
using System.Globalization;
using System.IO;
using System.Linq;

namespace ExprParser
{
	public sealed class OptNLiteralExpr : OptNExprBase, IOptLiteralExpr
	{
		public OptNLiteralExpr(double res)
		{
			kind = OptLiteralType.oltNum;
			this.res = res;
		}
		public override void Save(BinaryWriter bw)
		{
			bw.Write((byte)kind);
			bw.Write((byte)0);
			// Writes kind, a zero byte and the double; Load reads the two bytes before the value.
			bw.Write(res);
		}
		public override string ToString(string[] nvn, string[] svn, string[] ovn)
		{
			return res.ToString(CultureInfo.InvariantCulture);
		}
	}

	public sealed class OptSLiteralExpr : OptSExprBase, IOptLiteralExpr
	{
		public OptSLiteralExpr(string res)
		{
			kind = OptLiteralType.oltStr;
			this.res = res;
		}
		public override void Save(BinaryWriter bw)
		{
			bw.Write((byte)kind);
			bw.Write((byte)0);
			bw.Write(res);
		}
		public override string ToString(string[] nvn, string[] svn, string[] ovn)
		{
			return "\"" + res + "\"";
		}
	}

	///The value of a variable that nothing assigns
	public sealed class OptNullLiteralExpr : OptOExprBase, IOptLiteralExpr
	{
		public OptNullLiteralExpr()
		{
			kind = OptLiteralType.oltNull;
		}
		public override void Save(BinaryWriter bw)
		{
			bw.Write((byte)kind);
			bw.Write((byte)0);
		}
		public override string ToString(string[] nvn, string[] svn, string[] ovn)
		{
			return "null";
		}
	}

	///Positive terms minus negative ones, all numbers
	public sealed class OptNSumExpr : OptNExprBase
	{
		public OptNSumExpr(int npos, OptExprBase[] subs)
		{
			Build(OptLiteralType.oltNSum, npos, subs);
		}
		protected override void Compute()
		{
			// Example: npos 2 over 5, 3 and 1 gives 5 + 3 - 1 = 7. Each sub must be numeric, as
			// the casts require.
			res = 0;
			for (int i = 0; i < subs.Length; ++i)
				if (i < npos) res += ((OptNExprBase)subs[i]).res;
				else res -= ((OptNExprBase)subs[i]).res;
		}
		public override string ToString(string[] nvn, string[] svn, string[] ovn)
		{
			return Join("+", "-", nvn, svn, ovn);
		}
	}

	///A sum of numbers, or the concatenation of its positive terms when any value is a string
	public sealed class OptOSumExpr : OptOExprBase
	{
		public OptOSumExpr(int npos, OptExprBase[] subs)
		{
			Build(OptLiteralType.oltOSum, npos, subs);
		}
		protected override void Compute()
		{
			var vals = subs.Select(s => s.GetRes()).ToArray();
			// Without strings, null counts as 0. With any string, a negative term throws
			// StrSubtractionException; otherwise all values are concatenated, so "a", 1.5 and null
			// give "a1.5".
			if (!vals.Any(v => v is string))
				res = vals.Select((v, i) => (i < npos ? 1 : -1) * (v == null ? 0 : (double)v)).Sum();
			else if (npos < vals.Length) throw new StrSubtractionException();
			else res = string.Concat(vals.Select(ObjToStr));
		}
		protected override OptExprBase Simplified()
		{
			// Once every optimized sub is numeric, the sum can be typed as a number.
			return subs.All(s => s is OptNExprBase) ? new OptNSumExpr(npos, subs) : (OptExprBase)this;
		}
		public override string ToString(string[] nvn, string[] svn, string[] ovn)
		{
			return Join("+", "-", nvn, svn, ovn);
		}
	}

	///Positive factors over negative ones
	public sealed class OptNMltExpr : OptNExprBase
	{
		public OptNMltExpr(int npos, OptExprBase[] subs)
		{
			Build(OptLiteralType.oltNMlt, npos, subs);
		}
		protected override void Compute()
		{
			// Example: npos 1 over 6, 2 and 3 gives 6 / 2 / 3 = 1; dividing by 0 follows double
			// rules and gives infinity or NaN.
			res = 1;
			for (int i = 0; i < subs.Length; ++i)
				if (i < npos) res *= ((OptNExprBase)subs[i]).res;
				else res /= ((OptNExprBase)subs[i]).res;
		}
		public override string ToString(string[] nvn, string[] svn, string[] ovn)
		{
			return Join("*", "/", nvn, svn, ovn);
		}
	}

	///Its sub-expression, which must be a number or null (0)
	public sealed class OptDeflyNumExpr : OptNExprBase
	{
		public OptDeflyNumExpr(OptExprBase o)
		{
			Build(OptLiteralType.oltDeflyNum, 0, new[] { o });
		}
		/// <summary>
		/// Makes DeduseVarsTypes forbid a string-typed sub.
		/// </summary>
		protected override bool SubsAreNum => true;
		protected override void Compute()
		{
			var v = subs[0].GetRes();
			if (v is string) throw new ValueCannotBeStr();
			// A boxed double is unboxed, and null stands for 0.
			res = v == null ? 0 : (double)v;
		}
		protected override OptExprBase Simplified()
		{
			// A sub already typed as a number needs no check, so the wrapper is dropped.
			return subs[0] is OptNExprBase ? subs[0] : this;
		}
		public override string ToString(string[] nvn, string[] svn, string[] ovn)
		{
			return "DeflyNum(" + subs[0].ToString(nvn, svn, ovn) + ")";
		}
	}

	public sealed class OptToStrExpr : OptSExprBase
	{
		public OptToStrExpr(OptExprBase o)
		{
			Build(OptLiteralType.oltToStr, 0, new[] { o });
		}
		protected override void Compute()
		{
			res = ObjToStr(subs[0].GetRes());
		}
		protected override OptExprBase Simplified()
		{
			// A sub already typed as a string needs no conversion.
			return subs[0] is OptSExprBase ? subs[0] : this;
		}
		public override string ToString(string[] nvn, string[] svn, string[] ovn)
		{
			return "Str(" + subs[0].ToString(nvn, svn, ovn) + ")";
		}
	}
}
