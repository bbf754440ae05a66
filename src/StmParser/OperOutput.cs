/*
 * Output statement for a string value that may change while the script runs. GetCalc first
 * evaluates Value and then hands Value.res to the script's output callback. Optimize and
 * FinalOptimize optimize the value and pass it to Simplify. Simplify turns the statement into an
 * OperConstOutput once the value is static, and otherwise keeps or rebuilds this statement.
 */
using ExprParser;
using System;
using System.Collections.Generic;
using System.IO;

namespace StmParser
{
	public sealed class OperOutput : OperStmBase
	{
		public InputSValue Value;
		public void InitOutput(){
		}
		internal void Calc(ExecutingContext ec)
		{
			var otpc = ec.scr.otp;
			if (otpc != null) otpc(Value.res);
		}
		public OperOutput(StmBlock bl, string[] par)
		{
			InitOutput();
			// par[0] is the statement keyword, so a value needs at least two entries.
			if (par.Length < 2)
				throw new InsufficientStmParamCount(bl.scr, 2, par);
			Value = new DInputSValue(par[1]);
		}
		public OperOutput(InputSValue otp, StmBlock bl)
		{
			InitOutput();
			this.Value = otp;
			this.bl = bl;
			this.scr = bl.scr;
		}
		/// <summary>
		/// Uses a reference check: when optimizing handed back the same value object, this
		/// statement is reused instead of being copied.
		/// </summary>
		public StmBase Simplify(InputSValue notp)
		{
			if (notp is SInputSValue) return new OperConstOutput(notp.res, bl);
			else if (Value == notp) return this;
			return new OperOutput(notp , this.bl);
		}
		public override StmBase Optimize(HashSet<string> nvn, HashSet<string> svn)
		{
			return Simplify(Value.Optimize(nvn, svn));
		}

		public override StmBase FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
		{
			return Simplify(Value.FinalOptimize(nvn, svn, ovn));
		}

		public override IEnumerable<OptExprWrapper> GetAllExprs() { return Value.GetAllExprs(); }

		
		public override void Save(BinaryWriter bw)
		{
			base.Save(bw);
			bw.Write((byte)6);
			// Tag bytes 6 and 3 are written here; OperConstOutput writes 6 and 131.
			bw.Write((byte)3);
			Value.Save(bw);
		}

		public static OperStmBase Load(BinaryReader br)
		{
			var res = new OperOutput();
			res.Value = InputSValue.Load(br);
			return res;
		}

		public override IEnumerable<Action<ExecutingContext>> GetCalc()
		{
			// The order matters, because Calc reads Value.res, which the value's own action fills
			// in first.
			return new Action<ExecutingContext>[]
			{
				this.Value.GetCalc(),
				this.Calc
			};
		}

		public override String ToString()
		{
			return String.Format("Output {0}", Value);
		}
		protected internal OperOutput()=>InitOutput();static OperOutput(){
		}
	}
}
