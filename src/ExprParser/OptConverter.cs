/*
 * Converts a parse tree into optimized nodes. A sum is typed as numeric when every term is, and
 * product factors are forced to numbers. The result is wrapped with every variable listed as being
 * of unknown type, then optimized.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExprParser
{
	///Turns a parse tree into an optimized expression
	public class OptConverter
	{
		/// <summary>
		/// Every variable name that Convert met on this instance; it sizes o_vars.
		/// </summary>
		private readonly HashSet<string> names = new HashSet<string>();

		private OptExprBase Convert(Expr e)
		{
			switch (e)
			{
				case NumLiteralExpr n: return new OptNLiteralExpr(n.val);
				case StrLiteralExpr s: return new OptSLiteralExpr(s.val);
				case VarExpr v:
					names.Add(v.name);
					return new UnOptVarExpr(v.name);
				case SumExpr s:
					var terms = s.pos.Concat(s.neg).Select(Convert).ToArray();
					if (terms.All(t => t is OptNExprBase)) return new OptNSumExpr(s.pos.Count, terms);
					return new OptOSumExpr(s.pos.Count, terms);
				default:
					var m = (MltExpr)e;
					// A factor typed as string throws ConflictingExprTypesException, and one of
					// unknown type gets a run-time check.
					return new OptNMltExpr(m.pos.Count, m.pos.Concat(m.neg).Select(f => OptExprBase.AsDefinitelyNumExpr(Convert(f), null)).ToArray());
			}
		}

		public OptExprWrapper GetOptExprWrapper(Expr e, Func<OptExprBase, OptExprBase> conv)
		{
			var main = Convert(e);
			if (conv != null) main = conv(main);
			OptExprWrapper res;
			if (main is OptNExprBase n) res = new OptNExprWrapper(n);
			else if (main is OptSExprBase s) res = new OptSExprWrapper(s);
			else res = new OptOExprWrapper((OptOExprBase)main);
			res.n_vars_names = new string[0];
			res.s_vars_names = new string[0];
			// Variable types aren't known yet, so every name goes into the object slots.
			res.o_vars_names = names.ToArray();
			res.n_vars = new double[0];
			res.s_vars = new string[0];
			res.o_vars = new object[names.Count];
			res.ResetCalc();//Optimize returns res itself when nothing changes, and resets any new wrapper
			return res.Optimize(new HashSet<string>(), new HashSet<string>());
		}
	}
}
