/*
 * Represents a string variable bound to a slot of a shared string array. Calc copies source[id]
 * into the result, Save writes two type bytes and the index, and UnFixVarExprs maps the index back
 * to its name in the string name table, wrapped as a string expression.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ExprParser
{
	public sealed class OptSVarExpr : OptSExprBase, IOptVarExpr
	{
		public string[] source;
		public int id;
		public void InitializeString()
		{

		}
		public OptSVarExpr(BinaryReader br, string[] sv)
		{
			InitializeString();
			source = sv;
			// Only the Int32 index is read here, so the type bytes that Save writes before it must
			// already be consumed.
			id = br.ReadInt32();
		}

		public override IOptExpr UnFixVarExprs(string[] nn, string[] ns, string[] no)
		{
			return OptExprBase.AsStrExpr(new UnOptVarExpr(ns[id]));
		}

		public override bool IsSame(IOptExpr oe)
		{
			// Matches by index alone, so the source array is not compared.
			return oe is OptSVarExpr v && v.id == id;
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
			bw.Write((byte) OptInternalLiteralType.ointVarSExpr);
			bw.Write(id);
		}
		protected internal OptSVarExpr()
		{
			InitializeString();
		}
		public override string ToString(string[] nvn, string[] svn, string[] ovn)
		{
			var res = "";
			{
				var result = new StringBuilder();
				result.Append("(");
				result.Append(svn[id]);
				result.Append("+%Str)");
				res = result.ToString();
			}
			return res;
		}
	}
}
