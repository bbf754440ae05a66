/*
 * Statement that stores a random number in the variable vname each time it runs. It is never
 * folded to a constant. During both optimization passes it moves vname into nvn and takes it out
 * of svn and, in the final pass, out of ovn. DoesRewriteVar reports vname as the only variable it
 * overwrites.
 */
using ExprParser;
using System;
using System.Collections.Generic;
using System.IO;
namespace StmParser
{
	public sealed class OperRandom : OperStmBase
	{
		public string vname;
		public void InitRandom(){
			if(string.IsNullOrEmpty(vname))vname="";
		}
		internal void Calc(ExecutingContext ec)
		{
			// A new random value is drawn on every execution, so repeated runs of the same
			// statement give different results.
			ec.SetVar(vname, PABCSystem.PABCSystem.Random());
		}
		public OperRandom( StmBlock bl,  String[] par)
		{
			InitRandom();
			if (par.Length < 2)
				throw new InsufficientStmParamCount(bl.scr, 2, par);
			this.vname = par[1];
		}
		
		public override void CheckSngDef()
		{
			// Asks the script whether vname may be assigned here, using the block's file name.
			scr.CheckCanOverride(vname, bl.fname);
		}
		

		/// <summary>
		/// Always returns the same statement; only the name sets change. ovn is null when called
		/// from Optimize, so it is changed only by FinalOptimize.
		/// </summary>
		public StmBase Simplify(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
		{
			StmBase res = this; //save the link (variables it contains are used a bit different)
			nvn.Add(vname);
			svn.Remove(vname);
			if (ovn != null) ovn.Remove(vname);
			return res;
		}
		public override StmBase Optimize(HashSet<string> nvn, HashSet<string> svn)
		{
			return Simplify(nvn, svn, null);
		}

		public override StmBase FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
		{
			return Simplify(nvn, svn, ovn);
		}

		public override bool DoesRewriteVar(string vn)
		{
			return (this.vname == vn);
		}

		

		public override void Save(BinaryWriter bw)
		{
			base.Save(bw);
			bw.Write((byte)6);
			// Tag bytes 6 and 2; Load expects the reader to be positioned just past them.
			bw.Write((byte)2);
			bw.Write(vname);
		}

		
		public static OperStmBase Load(BinaryReader br)
		{
			var res = new OperRandom();
			res.vname = br.ReadString();
			return res;
		}

		public override IEnumerable<Action<ExecutingContext>> GetCalc()
		{
			return new Action<ExecutingContext>[]
			{
				this.Calc
			};
		}

		public override String ToString()
		{
			return String.Format("Random {0} //Const", vname);
		}
		protected internal OperRandom()=>InitRandom();static OperRandom(){
		}
	}
}
