/*
 * Represents an object-typed variable bound to a slot of a shared object array. Each evaluation
 * copies source[id] into the result, and saving writes two type bytes and then the index.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ExprParser
{
	public sealed class OptOVarExpr : OptOExprBase, IOptVarExpr
	{
		public object[] source;
		public int id;
		public void InitializeObject()
		{

		}
		public OptOVarExpr(BinaryReader br, object[] ov)
		{
			InitializeObject();
			source = ov;
			id = br.ReadInt32();
		}

		public override IOptExpr UnFixVarExprs(string[] nn, string[] ns, string[] no)
		{
			// Unlike the numeric and string forms, the name is returned without a type wrapper.
			return new UnOptVarExpr(no[id]);
		}

		public override bool IsSame(IOptExpr oe)
		{
			return oe is OptOVarExpr v && v.id == id;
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
			bw.Write((byte) OptInternalLiteralType.ointVarOExpr);
			bw.Write(id);
		}
		protected internal OptOVarExpr()
		{
			InitializeObject();
		}
		public override string ToString(string[] nvn, string[] svn, string[] ovn)
		{
			// Prints the bare name with no type suffix.
			return ovn[id];
		}
	}
}
