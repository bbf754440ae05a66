/*
 * Represents a variable known only by name before it is bound. FixVarExprs and FinalFixVarExprs
 * look the name up in the numeric, then string, then object name lists and return an index-bound
 * variable over the matching value array. DeduseVarsTypes narrows untyped names to numeric or
 * string across the all, global and local name sets, and throws on conflicts.
 */
using System.Collections.Generic;
using PABCSystem;
using System;
using System.Linq;
using System.Text;

namespace ExprParser
{
	public sealed class UnOptVarExpr : OptOExprBase, IOptVarExpr
	{
		public string name;
		public void NormalizeName()
		{
			if (string.IsNullOrEmpty(name)) name = "";
		}
		public UnOptVarExpr(string name)
		{
			NormalizeName();
			this.name = name;
		}
		public override IOptExpr FixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
		{
			if (nn.Contains(name)) return new OptNVarExpr { source = sn, id = nn.IndexOf(name) };
			if (ns.Contains(name))
				return new OptSVarExpr
				{
					source = ss,
					id = ns.IndexOf(name)
				};
			// Any name that is not in the numeric or string lists falls through to an object
			// variable.
			return new OptOVarExpr { source = so, id = no.IndexOf(name) };
		}
		public override IOptExpr FinalFixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns,
			string[] no)
		{
			if (nn.Contains(name)) return new OptNVarExpr { source = sn, id = nn.IndexOf(name) };
			if (ns.Contains(name)) return new OptSVarExpr { source = ss, id = ns.IndexOf(name) };
			if (no.Contains(name)) return new OptOVarExpr { source = so, id = no.IndexOf(name) };
			// Unlike FixVarExprs, a name found in no list becomes a null literal.
			return new OptNullLiteralExpr();
		}

		public override IOptExpr ReplaceVar(string vn, OptExprBase oe)
		{
			return vn == name ? oe : this;
		}

		public override void DeduseVarsTypes(
			HashSet<string> anvn, HashSet<string> asvn, HashSet<string> aovn,
			HashSet<string> gnvn, HashSet<string> gsvn, HashSet<string> govn,
			HashSet<string> lnvn, HashSet<string> lsvn, HashSet<string> lovn,
			bool CB_N, bool CB_S,
			Dictionary<string, ExprContextArea> NumChecks, Dictionary<string, ExprContextArea> StrChecks
		)
		{
			// Because && binds tighter than ||, this branch runs for a known numeric name, or for
			// an untyped name when CB_S is false.
			if (anvn.Contains(name) || aovn.Contains(name) && !CB_S)
			{
				// Throws when CB_N is false, or when the name is already string-typed in any
				// scope.
				if (!CB_N) throw new ConflictingExprTypesException(null, null);
				if (asvn.Contains(name) || gsvn.Contains(name) || lsvn.Contains(name)) throw new ConflictingExprTypesException(null, null);
				// An untyped name forced to numeric gets a single NumChecks entry, keyed by name
				// with a null area.
				if (aovn.Contains(name) && !NumChecks.ContainsKey(name)) NumChecks[name] = null;
				lovn.Remove(name);
				lnvn.Add(name);
				// Moves the name from the untyped set to the typed set in both the all and global
				// scopes.
				if (aovn.Remove(name)) anvn.Add(name);
				if (govn.Remove(name)) gnvn.Add(name);
			}
			else if (asvn.Contains(name) || aovn.Contains(name) && !CB_N)
			{
				if (!CB_S) throw new ConflictingExprTypesException(null, null);
				if (anvn.Contains(name) || gnvn.Contains(name) || lnvn.Contains(name)) throw new ConflictingExprTypesException(null, null);
				if (aovn.Contains(name) && !StrChecks.ContainsKey(name)) StrChecks[name] = null;
				lovn.Remove(name);
				lsvn.Add(name);
				if (aovn.Remove(name)) asvn.Add(name);
				if (govn.Remove(name)) gsvn.Add(name);
			}
			else if (aovn.Contains(name) && !(lnvn.Contains(name) || lsvn.Contains(name) || lovn.Contains(name)))
				lovn.Add(name);
		}

		public override bool IsSame(IOptExpr oe)
		{
			return oe is UnOptVarExpr v && v.name == name;
		}

		protected internal UnOptVarExpr()
		{
			NormalizeName();
		}
		public override string ToString(string[] nvn, string[] svn, string[] ovn)
		{
			var res = "";
			{
				var result = new StringBuilder();
				result.Append("(%UnFixed+");
				result.Append(name);
				result.Append(")");
				res = result.ToString();
			}
			return res;
		}
	}
}
