/*
 * Represents a numeric variable already bound to a slot of a shared double array. Calc copies
 * source[id] into the inherited result, Save writes two type bytes followed by the index, and
 * UnFixVarExprs turns it back into a name-based variable wrapped as numeric.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ExprParser
{
	public sealed class OptNVarExpr : OptNExprBase, IOptVarExpr
	{
		public double[] source;
		public int id;
		public void InitializeNumeric()
		{

		}
		public OptNVarExpr(BinaryReader br, double[] nv)
		{
			InitializeNumeric();
			source = nv;
			// Only the Int32 index is read here, so the two type bytes that Save writes before it
			// must already be consumed.
			id = br.ReadInt32();
		}

		public override IOptExpr UnFixVarExprs(string[] nn, string[] ns, string[] no)
		{
			return OptExprBase.AsDefinitelyNumExpr(new UnOptVarExpr(nn[id]), null);
		}

		public override bool IsSame(IOptExpr oe)
		{
			// Matches by index alone, so the source array is not compared.
			return oe is OptNVarExpr v && v.id == id;
		}

		public void Calc()
		{
			res = source[id];
		}

		public override IEnumerable<Action> GetCalc()
		{
			yield return Calc;
		}

		public override void Save(BinaryWriter bw)
		{
			bw.Write((byte) OptLiteralType.oltInternal);
			bw.Write((byte) OptInternalLiteralType.ointVarNExpr);
			bw.Write(id);
		}
		protected internal OptNVarExpr()
		{
			InitializeNumeric();
		}
		public override string ToString(string[] nvn, string[] svn, string[] ovn)
		{
			var res = "";
			{
				var result = new StringBuilder();
				result.Append("(");
				// For id 1 with nvn[1] equal to "x", this yields "(x+%Num)".
				result.Append(nvn[id]);
				result.Append("+%Num)");
				res = result.ToString();
			}
			return res;
		}
	}
}
