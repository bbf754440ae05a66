/*
 * Base of the optimized expression tree. Each node carries a kind, the count npos of positive
 * subs, the subs themselves and a result typed as number, string or object known only at run time.
 * Rewrites rebuild a node through Map and Create only when a sub changed. Optimize folds subtrees
 * over literals into literals. GetCalc lists Compute steps children first, so each node's res is
 * filled before its parent reads it, and Save and Load write and read the tree in pre-order binary
 * form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace ExprParser
{
	public delegate void CalcHandler();

	///Only ever a null dictionary value: its key names a variable that is checked at run time
	public abstract class ExprContextArea
	{
	}

	public interface IOptVarExpr
	{
	}

	public interface IOptLiteralExpr
	{
	}

	///First byte that Save writes
	public enum OptLiteralType : byte
	{
		oltNum, oltStr, oltNull, oltNSum, oltOSum, oltNMlt, oltDeflyNum, oltToStr, oltInternal
	}

	///Second byte that a variable's Save writes
	public enum OptInternalLiteralType : byte
	{
		ointVarNExpr, ointVarSExpr, ointVarOExpr
	}

	public interface IOptExpr
	{
		IOptExpr FixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no);
		IOptExpr FinalFixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no);
		IOptExpr ReplaceVar(string vn, OptExprBase oe);
		void DeduseVarsTypes(
			HashSet<string> anvn, HashSet<string> asvn, HashSet<string> aovn,
			HashSet<string> gnvn, HashSet<string> gsvn, HashSet<string> govn,
			HashSet<string> lnvn, HashSet<string> lsvn, HashSet<string> lovn,
			bool CB_N, bool CB_S,
			Dictionary<string, ExprContextArea> NumChecks, Dictionary<string, ExprContextArea> StrChecks
		);
		bool IsSame(IOptExpr oe);
		IOptExpr Optimize();
		void ClampLists();
	}

	///Optimized expression: a node and its sub-expressions, which it never changes in place
	public abstract class OptExprBase : IOptExpr
	{
		public OptLiteralType kind = OptLiteralType.oltInternal;
		///In sums and products the first npos sub-expressions are the positive ones
		public int npos;
		public OptExprBase[] subs = new OptExprBase[0];

		protected void Build(OptLiteralType kind, int npos, OptExprBase[] subs)
		{
			this.kind = kind;
			this.npos = npos;
			this.subs = subs;
		}

		public abstract object GetRes();
		public abstract string ToString(string[] nvn, string[] svn, string[] ovn);

		///Computes res from the sub-expressions' res
		protected virtual void Compute()
		{
		}
		///What this node, its sub-expressions optimized, stands for when they aren't all literals
		protected virtual OptExprBase Simplified()
		{
			return this;
		}
		///True when no string may stand under this node
		protected virtual bool SubsAreNum => false;

		///A node of kind t over subs
		private static OptExprBase Create(OptLiteralType t, int npos, OptExprBase[] subs)
		{
			switch (t)
			{
				case OptLiteralType.oltNSum: return new OptNSumExpr(npos, subs);
				case OptLiteralType.oltOSum: return new OptOSumExpr(npos, subs);
				case OptLiteralType.oltNMlt: return new OptNMltExpr(npos, subs);
				case OptLiteralType.oltDeflyNum: return new OptDeflyNumExpr(subs[0]);
				// Any other kind, oltToStr included, becomes OptToStrExpr.
				default: return new OptToStrExpr(subs[0]);
			}
		}
		private IOptExpr Map(Func<OptExprBase, IOptExpr> f)
		{
			var ns = subs.Select(s => (OptExprBase)f(s)).ToArray();
			// An unchanged node is returned as is, so callers can detect change by reference; a
			// node without subs is always unchanged here.
			return ns.SequenceEqual(subs) ? this : Create(kind, npos, ns);
		}

		public virtual IOptExpr FixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
		{
			return Map(s => s.FixVarExprs(sn, ss, so, nn, ns, no));
		}
		public virtual IOptExpr FinalFixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
		{
			return Map(s => s.FinalFixVarExprs(sn, ss, so, nn, ns, no));
		}
		public virtual IOptExpr UnFixVarExprs(string[] nn, string[] ns, string[] no)
		{
			return Map(s => s.UnFixVarExprs(nn, ns, no));
		}
		public virtual IOptExpr ReplaceVar(string vn, OptExprBase oe)
		{
			return Map(s => s.ReplaceVar(vn, oe));
		}
		public virtual void ClampLists()
		{
			foreach (var s in subs) s.ClampLists();
		}
		public virtual void DeduseVarsTypes(
			HashSet<string> anvn, HashSet<string> asvn, HashSet<string> aovn,
			HashSet<string> gnvn, HashSet<string> gsvn, HashSet<string> govn,
			HashSet<string> lnvn, HashSet<string> lsvn, HashSet<string> lovn,
			bool CB_N, bool CB_S,
			Dictionary<string, ExprContextArea> NumChecks, Dictionary<string, ExprContextArea> StrChecks
		)
		{
			// CB_N false forbids a numeric node here and CB_S false forbids a string node; subs
			// get CB_N true, and CB_S false only under a node whose SubsAreNum holds, such as
			// OptDeflyNumExpr.
			if (this is OptNExprBase && !CB_N) throw new ConflictingExprTypesException(typeof(double), typeof(string));
			if (this is OptSExprBase && !CB_S) throw new ConflictingExprTypesException(typeof(string), typeof(double));
			foreach (var s in subs)
				s.DeduseVarsTypes(anvn, asvn, aovn, gnvn, gsvn, govn, lnvn, lsvn, lovn, true, !SubsAreNum, NumChecks, StrChecks);
		}
		public virtual bool IsSame(IOptExpr oe)
		{
			var o = oe as OptExprBase;
			// Literals must also hold equal values, and boxed doubles and strings compare by value
			// through Equals.
			return o != null && o.GetType() == GetType() && o.npos == npos && o.subs.Length == subs.Length
				&& (!(this is IOptLiteralExpr) || Equals(o.GetRes(), GetRes()))
				&& subs.Zip(o.subs, (a, b) => a.IsSame(b)).All(same => same);
		}
		///Optimizes the sub-expressions; over literals only, computes itself into a literal
		public virtual IOptExpr Optimize()
		{
			var res = (OptExprBase)Map(s => s.Optimize());
			// Leaves and nodes with any non-literal sub only get Simplified; otherwise the node is
			// evaluated now. Example: OptNSumExpr with npos 1 over literals 3 and 1 computes 2 and
			// becomes OptNLiteralExpr(2).
			if (res.subs.Length == 0 || !res.subs.All(s => s is IOptLiteralExpr)) return res.Simplified();
			res.Compute();
			return LiteralOf(res.GetRes());
		}
		public virtual IEnumerable<Action> GetCalc()
		{
			// Post-order: each sub's steps come first, then this node's Compute, and leaves add
			// none; running them in order leaves res set on the root.
			return subs.SelectMany(s => s.GetCalc()).Concat(subs.Length == 0 ? new Action[0] : new Action[] { Compute });
		}

		public virtual void Save(BinaryWriter bw)
		{
			bw.Write((byte)kind);
			// Load reads this byte for every kind, so it must always be written.
			bw.Write((byte)0);
			bw.Write(npos);
			bw.Write(subs.Length);
			foreach (var s in subs) s.Save(bw);
		}
		public static OptExprBase Load(BinaryReader br, double[] nv, string[] sv, object[] ov)
		{
			var t = (OptLiteralType)br.ReadByte();
			// Read for every kind to keep the stream position; it matters only for oltInternal.
			var it = (OptInternalLiteralType)br.ReadByte();
			switch (t)
			{
				case OptLiteralType.oltNum: return new OptNLiteralExpr(br.ReadDouble());
				case OptLiteralType.oltStr: return new OptSLiteralExpr(br.ReadString());
				case OptLiteralType.oltNull: return new OptNullLiteralExpr();
				case OptLiteralType.oltInternal:
					if (it == OptInternalLiteralType.ointVarNExpr) return new OptNVarExpr(br, nv);
					if (it == OptInternalLiteralType.ointVarSExpr) return new OptSVarExpr(br, sv);
					return new OptOVarExpr(br, ov);
			}
			// The remaining kinds are inner nodes: npos, the sub count, then each sub recursively,
			// mirroring Save.
			var n = br.ReadInt32();
			var ns = new OptExprBase[br.ReadInt32()];
			for (int i = 0; i < ns.Length; ++i) ns[i] = Load(br, nv, sv, ov);
			return Create(t, n, ns);
		}

		///Sub-expressions in brackets, plus before the positive ones but the first, minus before the negative ones
		protected string Join(string plus, string minus, string[] nvn, string[] svn, string[] ovn)
		{
			var res = new StringBuilder();
			for (int i = 0; i < subs.Length; ++i)
			{
				// Example: subs a, b and c with npos 2 and the signs + and - give "(a)+(b)-(c)";
				// with npos 0 every sub gets the minus sign.
				if (i >= npos) res.Append(minus);
				else if (i > 0) res.Append(plus);
				res.Append("(" + subs[i].ToString(nvn, svn, ovn) + ")");
			}
			return res.ToString();
		}

		public static OptExprBase LiteralOf(object val)
		{
			if (val is double d) return new OptNLiteralExpr(d);
			if (val is string s) return new OptSLiteralExpr(s);
			// Anything that is neither a double nor a string, null included, becomes the null
			// literal.
			return new OptNullLiteralExpr();
		}
		///o as a number; ifnot() when o is a string
		public static OptExprBase AsDefinitelyNumExpr(OptExprBase o, Action ifnot)
		{
			// Numbers pass through and values of unknown type get a run-time check; string-typed
			// ones call ifnot before throwing.
			if (o is OptNExprBase) return o;
			if (o is OptOExprBase) return new OptDeflyNumExpr(o);
			if (ifnot != null) ifnot();
			throw new ConflictingExprTypesException(typeof(string), typeof(double));
		}
		public static OptExprBase AsStrExpr(OptExprBase o)
		{
			// A non-string node is wrapped so that its value is converted when computed.
			return o is OptSExprBase ? o : new OptToStrExpr(o);
		}
		public static string ObjToStr(object o)
		{
			// Invariant culture keeps 1.5 as "1.5" in any locale, and null gives the empty string.
			return Convert.ToString(o, CultureInfo.InvariantCulture);
		}
	}

	public abstract class OptNExprBase : OptExprBase
	{
		/// <summary>
		/// Parents read this directly after casting, so it must be set before their Compute runs.
		/// </summary>
		public double res;
		public override object GetRes()
		{
			return res;
		}
	}

	public abstract class OptSExprBase : OptExprBase
	{
		public string res;
		public override object GetRes()
		{
			return res;
		}
	}

	///Its type is known only at run time
	public abstract class OptOExprBase : OptExprBase
	{
		/// <summary>
		/// Null, a boxed double or a string; sums treat null as 0.
		/// </summary>
		public object res;
		public override object GetRes()
		{
			return res;
		}
	}
}
