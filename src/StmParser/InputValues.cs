/*
 * Parameters of statements are held either as a fixed value (the S classes) or as an expression
 * (the D classes), for strings and numbers alike. Optimize and FinalOptimize pass the name sets on
 * to the expression, and when the result is a literal they swap in a fixed value, so a constant
 * parameter is no longer evaluated at run time. At run time GetCalc gives an action that writes
 * the current value into res; fixed values give null because res was set when they were built.
 * Save writes a tag byte, 0 for fixed or 1 for an expression, followed by the value, and Load
 * reads that same layout back.
 */
using ExprParser;
using System;
using System.Collections.Generic;
using System.IO;

namespace StmParser
{
	///A string parameter of an operator
	public abstract class InputSValue
	{
		/// <summary>
		/// For a fixed value, res is set once in the constructor. For an expression, it is
		/// rewritten each time the GetCalc action runs, so it is current only after that action has
		/// run.
		/// </summary>
		public string res;
		public abstract InputSValue Optimize(HashSet<string> nvn, HashSet<string> svn);
		public abstract InputSValue FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn);
		public abstract IEnumerable<OptExprWrapper> GetAllExprs();
		public abstract void Save(BinaryWriter bw);
		///Computes res; null when there is nothing to compute
		public abstract Action<ExecutingContext> GetCalc();
		public static InputSValue Load(BinaryReader br)
		{
			// The tag byte written by Save picks the subclass: 0 is followed by the string itself,
			// and any other value by a saved expression.
			if (br.ReadByte() == 0) return new SInputSValue(br.ReadString());
			return new DInputSValue(OptExprWrapper.Load(br));
		}
	}

	public sealed class SInputSValue : InputSValue
	{
		public SInputSValue(string res)
		{
			this.res = res;
		}
		public override InputSValue Optimize(HashSet<string> nvn, HashSet<string> svn)
		{
			return this;
		}
		public override InputSValue FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
		{
			return this;
		}
		public override IEnumerable<OptExprWrapper> GetAllExprs()
		{
			return new OptExprWrapper[0];
		}
		public override void Save(BinaryWriter bw)
		{
			bw.Write((byte)0);
			bw.Write(res);
		}
		public override Action<ExecutingContext> GetCalc()
		{
			return null;
		}
		public override string ToString()
		{
			return "\"" + res + "\"";
		}
	}

	public sealed class DInputSValue : InputSValue
	{
		public OptExprWrapper e;
		/// <summary>
		/// Parses text as an expression and passes OptExprBase.AsStrExpr to FromExpr as its
		/// conversion.
		/// </summary>
		public DInputSValue(string text) : this(OptExprWrapper.FromExpr(Expr.FromString(text), OptExprBase.AsStrExpr))
		{
		}
		public DInputSValue(OptExprWrapper e)
		{
			this.e = e;
		}
		private InputSValue Simplify(OptExprWrapper ne)
		{
			// A literal left by optimization is turned into text with ObjToStr and kept as a fixed
			// value.
			if (ne.GetMain() is IOptLiteralExpr) return new SInputSValue(StmBase.ObjToStr(ne.GetMain().GetRes()));
			// The reference comparison returns this same object when the wrapper did not change,
			// so no new parameter is built.
			return ne == e ? this : new DInputSValue(ne);
		}
		public override InputSValue Optimize(HashSet<string> nvn, HashSet<string> svn)
		{
			return Simplify(e.Optimize(nvn, svn));
		}
		public override InputSValue FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
		{
			return Simplify(e.FinalOptimize(nvn, svn, ovn));
		}
		public override IEnumerable<OptExprWrapper> GetAllExprs()
		{
			return new[] { e };
		}
		public override void Save(BinaryWriter bw)
		{
			bw.Write((byte)1);
			e.Save(bw);
		}
		public override Action<ExecutingContext> GetCalc()
		{
			// Evaluates e against the context's variable tables and stores its text form in res,
			// replacing the value from the previous run.
			return ec => res = StmBase.ObjToStr(e.Calc(ec.nvs, ec.svs));
		}
		public override string ToString()
		{
			return e.ToString();
		}
	}

	///A numeric parameter of an operator
	public abstract class InputNValue
	{
		public double res;
		public abstract InputNValue Optimize(HashSet<string> nvn, HashSet<string> svn);
		public abstract InputNValue FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn);
		public abstract IEnumerable<OptExprWrapper> GetAllExprs();
		public abstract void Save(BinaryWriter bw);
		///Computes res; null when there is nothing to compute
		public abstract Action<ExecutingContext> GetCalc();
		public static InputNValue Load(BinaryReader br)
		{
			// Same layout as the string case: 0 is followed by a double, and any other tag by a
			// saved expression.
			if (br.ReadByte() == 0) return new SInputNValue(br.ReadDouble());
			return new DInputNValue(OptExprWrapper.Load(br));
		}
	}

	public sealed class SInputNValue : InputNValue
	{
		public SInputNValue(double res)
		{
			this.res = res;
		}
		public override InputNValue Optimize(HashSet<string> nvn, HashSet<string> svn)
		{
			return this;
		}
		public override InputNValue FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
		{
			return this;
		}
		public override IEnumerable<OptExprWrapper> GetAllExprs()
		{
			return new OptExprWrapper[0];
		}
		public override void Save(BinaryWriter bw)
		{
			bw.Write((byte)0);
			bw.Write(res);
		}
		public override Action<ExecutingContext> GetCalc()
		{
			return null;
		}
		public override string ToString()
		{
			return StmBase.ObjToStr(res);
		}
	}

	public sealed class DInputNValue : InputNValue
	{
		public OptExprWrapper e;
		/// <summary>
		/// Parses text, passing a converter that calls OptExprBase.AsDefinitelyNumExpr with null as
		/// its second argument.
		/// </summary>
		public DInputNValue(string text) : this(OptExprWrapper.FromExpr(Expr.FromString(text), o => OptExprBase.AsDefinitelyNumExpr(o, null)))
		{
		}
		public DInputNValue(OptExprWrapper e)
		{
			this.e = e;
		}
		private InputNValue Simplify(OptExprWrapper ne)
		{
			// The cast unboxes the literal's result, which throws InvalidCastException unless that
			// result is a boxed double.
			if (ne.GetMain() is IOptLiteralExpr) return new SInputNValue((double)ne.GetMain().GetRes());
			return ne == e ? this : new DInputNValue(ne);
		}
		public override InputNValue Optimize(HashSet<string> nvn, HashSet<string> svn)
		{
			return Simplify(e.Optimize(nvn, svn));
		}
		public override InputNValue FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
		{
			return Simplify(e.FinalOptimize(nvn, svn, ovn));
		}
		public override IEnumerable<OptExprWrapper> GetAllExprs()
		{
			return new[] { e };
		}
		public override void Save(BinaryWriter bw)
		{
			bw.Write((byte)1);
			e.Save(bw);
		}
		public override Action<ExecutingContext> GetCalc()
		{
			// Unboxes the computed result as a double into res each time the action runs.
			return ec => res = (double)e.Calc(ec.nvs, ec.svs);
		}
		public override string ToString()
		{
			return e.ToString();
		}
	}
}
