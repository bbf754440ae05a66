/*
 * Statements of a script share this base, which gives each one its run-time actions, its
 * expressions, optimization passes and a binary form. Optimize and FinalOptimize return either the
 * same statement or a replacement, and ExprStm also updates the name sets so later statements see
 * the type its assignment gives. Save writes a kind byte, 0 for an assignment and 1 for an
 * operator; LoadStm reads it back, then an operator id, and dispatches to the matching Load. The
 * directive base adds no actions and writes nothing.
 */
using ExprParser;
using System;
using System.Collections.Generic;
using System.IO;

namespace StmParser
{
	public abstract class StmBase
	{
		public StmBlock bl;
		public Script scr;

		public abstract IEnumerable<Action<ExecutingContext>> GetCalc();
		public abstract void Save(BinaryWriter bw);

		public virtual IEnumerable<OptExprWrapper> GetAllExprs()
		{
			return new OptExprWrapper[0];
		}
		public virtual void CheckSngDef()
		{
		}
		public virtual StmBase Optimize(HashSet<string> nvn, HashSet<string> svn)
		{
			return this;
		}
		/// <summary>
		/// By default the final pass drops ovn and runs the ordinary Optimize.
		/// </summary>
		public virtual StmBase FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
		{
			return Optimize(nvn, svn);
		}
		public virtual bool DoesRewriteVar(string vn)
		{
			return false;
		}

		///Truncates; throws when d is NaN, infinite or outside int
		public static int NumToInt(object context, double d)
		{
			// For example, 2.9 becomes 2, -2.9 becomes -2, and 3e9 raises OverflowException.
			return checked((int)d);
		}
		public static string ObjToStr(object o)
		{
			return OptExprBase.ObjToStr(o);
		}

		///Reads a statement that Save wrote
		public static StmBase LoadStm(BinaryReader br)
		{
			if (br.ReadByte() == 0) return ExprStm.Load(br);
			// This byte is read and not used; only the next byte picks the type. OperConstSleep
			// writes 1, 6 and 129, so it comes back here through case 129.
			br.ReadByte();
			switch (br.ReadByte())
			{
				case 1: return OperSleep.Load(br);
				case 2: return OperRandom.Load(br);
				case 3: return OperOutput.Load(br);
				case 129: return OperConstSleep.Load(br);
				// Any id not listed above falls through to OperConstOutput.
				default: return OperConstOutput.Load(br);
			}
		}
	}

	public abstract class OperStmBase : StmBase
	{
		///The kind byte: 0 is an assignment, 1 an operator
		public override void Save(BinaryWriter bw)
		{
			bw.Write((byte)1);
		}
	}

	///Acts while the file is read and leaves no statement
	public abstract class DrctStmBase : StmBase
	{
		public override IEnumerable<Action<ExecutingContext>> GetCalc()
		{
			return new Action<ExecutingContext>[0];
		}
		public override void Save(BinaryWriter bw)
		{
		}
	}

	///name=expr
	public sealed class ExprStm : StmBase
	{
		public string vname;
		public OptExprWrapper e;
		public ExprStm(string vname, OptExprWrapper e, StmBlock bl)
		{
			this.vname = vname;
			this.e = e;
			this.bl = bl;
			this.scr = bl.scr;
		}
		private ExprStm()
		{
		}
		internal void Calc(ExecutingContext ec)
		{
			ec.SetVar(vname, e.Calc(ec.nvs, ec.svs));
		}
		public override IEnumerable<Action<ExecutingContext>> GetCalc()
		{
			return new Action<ExecutingContext>[] { this.Calc };
		}
		public override IEnumerable<OptExprWrapper> GetAllExprs()
		{
			return new[] { e };
		}
		public override void CheckSngDef()
		{
			// Passes vname and the block's fname to the script's CheckCanOverride.
			scr.CheckCanOverride(vname, bl.fname);
		}
		public override bool DoesRewriteVar(string vn)
		{
			return vname == vn;
		}
		///Records the variable's new type
		private StmBase Simplify(OptExprWrapper ne, HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
		{
			// The name is first removed from every set, then added to the one matching the new
			// wrapper: a numeric wrapper goes to nvn, a string wrapper to svn, and anything else
			// to ovn. In Optimize ovn is null, so an assignment of neither kind leaves the name in
			// no set.
			nvn.Remove(vname);
			svn.Remove(vname);
			ovn?.Remove(vname);
			(ne is OptNExprWrapper ? nvn : ne is OptSExprWrapper ? svn : ovn)?.Add(vname);
			// The reference check keeps this statement when the expression is unchanged.
			return ne == e ? this : new ExprStm(vname, ne, bl);
		}
		public override StmBase Optimize(HashSet<string> nvn, HashSet<string> svn)
		{
			return Simplify(e.Optimize(nvn, svn), nvn, svn, null);
		}
		public override StmBase FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
		{
			return Simplify(e.FinalOptimize(nvn, svn, ovn), nvn, svn, ovn);
		}
		public override void Save(BinaryWriter bw)
		{
			bw.Write((byte)0);
			bw.Write(vname);
			e.Save(bw);
		}
		public static ExprStm Load(BinaryReader br)
		{
			// bl and scr are not read back, so on a loaded statement they stay null, and
			// CheckSngDef needs both of them.
			var res = new ExprStm();
			res.vname = br.ReadString();
			res.e = OptExprWrapper.Load(br);
			return res;
		}
		public override string ToString()
		{
			return vname + "=" + e;
		}
	}

	public sealed class OperConstSleep : OperStmBase
	{
		public int Length;
		public OperConstSleep(int l, StmBlock bl)
		{
			this.Length = l;
			this.bl = bl;
			this.scr = bl.scr;
		}
		private OperConstSleep()
		{
		}
		internal void Calc(ExecutingContext ec)
		{
			// Length was fixed when the statement was built, so no expression is evaluated here.
			PABCSystem.PABCSystem.Sleep(Length);
		}
		public override IEnumerable<Action<ExecutingContext>> GetCalc()
		{
			return new Action<ExecutingContext>[] { this.Calc };
		}
		public override void Save(BinaryWriter bw)
		{
			base.Save(bw);
			// After the kind byte 1 from the base, writes 6, then the id 129 that LoadStm switches
			// on, then Length as a 4-byte int.
			bw.Write((byte)6);
			bw.Write((byte)129);
			bw.Write(Length);
		}
		public static OperStmBase Load(BinaryReader br)
		{
			var res = new OperConstSleep();
			res.Length = br.ReadInt32();
			return res;
		}
		public override string ToString()
		{
			return String.Format("Sleep {0} //Const", Length);
		}
	}
}
