/*
 * Directive that declares a variable once. par[1] has the form name=type, optionally followed by
 * :readonly or :const=expr. Types num and str and the access words are matched case-insensitively,
 * and the name is lowercased. For const, the expression is wrapped to force the declared type, has
 * the script's constants substituted, and is optimized. It must end up as a literal, whose value
 * becomes the variable's value. The result is registered with AddSngDef.
 */
using ExprParser;
using System;
using System.Collections.Generic;
namespace StmParser
{
	public sealed class SingleDefDirective : DrctStmBase
	{
		public static void Create(StmBlock bl, string[] par)
		{
			if (par.Length < 2)
				throw new InsufficientStmParamCount(bl.scr, 2, par);
			// Split on ':' into at most two parts. For "x=num:const=2+3" this gives "x=num" and
			// "const=2+3", and the next split gives "x" and "num".
			string[] str_temp = ExprParser_implementation______.ExprParser_implementation______.SmartSplit(par[1], ":", 2);
			string[] temp = ExprParser_implementation______.ExprParser_implementation______.SmartSplit(str_temp[0], "=", 2);
			var var_name = temp[0].ToLower();
			var is_num = default(bool);
			if (temp[1].ToLower() == "num") is_num = true;
			else if (temp[1].ToLower() == "str") is_num = false;
			else
			{
				throw new InvalidVarTypeException(null, temp[1]);
			}
			object val = default(object);
			var vat = default(VarAccessT);
			// Without a ':' part the variable has no access limit and val stays null.
			if (str_temp.Length == 1) vat = VarAccessT.none;
			else if (str_temp[1].ToLower() == "readonly") vat = VarAccessT.read_only;
			else if (str_temp[1].ToLower().StartsWith("const"))
			{
				vat = VarAccessT.init_only;
				// Splitting "const=2+3" on '=' gives "const" and "2+3". Input like "constant=1"
				// fails the first check, and a bare "const" fails the length check.
				str_temp = ExprParser_implementation______.ExprParser_implementation______.SmartSplit(str_temp[1], "=", 2);
				if (str_temp[0].ToLower() != "const")
					throw new InvalidUseOfConstDefException(null);
				if(str_temp.Length!=2)
					throw new InvalidUseOfConstDefException(null);

				var expr = Expr.FromString(str_temp[1]);
				// The wrapper function matches the declared type, so a numeric variable with a
				// string expression ends in VarDefOtherTException through ThrowNonNumeric.
				var o_ex = (!is_num
					? OptExprWrapper.FromExpr(expr, EnsureString)
					: OptExprWrapper.FromExpr(expr, EnsureNumeric)
				);
				bl.scr.ReplaceAllConstsFor(o_ex);
				// The empty sets mean no variable values are known, so only constants and literals
				// can fold.
				var o_ex0 = o_ex.Optimize(new HashSet<string>(), new HashSet<string>());
				var opt_expr = o_ex0.GetMain();
				if (!(opt_expr is IOptLiteralExpr))
					throw new ConstExprExpectedException(str_temp[1], opt_expr);
				val = opt_expr.GetRes();
			}
			else throw new InvalidVarAccessTypeException(null, str_temp[1]);
			
			bl.scr.AddSngDef(var_name, is_num, val, vat, bl.fname);
		}public SingleDefDirective()=>InitSingleDef();static SingleDefDirective(){
		}
		public void InitSingleDef(){
		}
		/// <summary>
		/// Passed as the wrapper for num constants; ThrowNonNumeric runs when the expression cannot
		/// be numeric.
		/// </summary>
		public static OptExprBase EnsureNumeric(OptExprBase o)
		{
			return OptExprBase.AsDefinitelyNumExpr(o, ThrowNonNumeric);
		}
		public static void ThrowNonNumeric()
		{
			throw new VarDefOtherTException(null);
		}
		public static OptExprBase EnsureString(OptExprBase o)
		{
			return OptExprBase.AsStrExpr(o);
		}
	}
}
