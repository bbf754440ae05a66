/*
 * Pauses execution for a numeric duration. GetCalc evaluates Duration and then Calc converts its
 * result to an int and passes it to PABCSystem.Sleep. A negative length raises
 * InvalidSleepLengthException. When optimization makes the duration static, Simplify checks it
 * right away and replaces the statement with OperConstSleep.
 */
using ExprParser;
using System;
using System.Collections.Generic;
using System.IO;

namespace StmParser
{
	public sealed class OperSleep : OperStmBase
	{
		public InputNValue Duration;
		public void InitSleep(){
		}
		internal void Calc(ExecutingContext ec)
		{
			// NumToInt is applied to the computed value, so a negative result is caught here,
			// before the sleep starts.
			int l_res = NumToInt(null, this.Duration.res);
			if (l_res < 0) throw new InvalidSleepLengthException(ec.scr, l_res);
			PABCSystem.PABCSystem.Sleep(l_res);
		}
		public OperSleep(StmBlock bl, string[] par)
		{
			InitSleep();
			if (par.Length < 2)
				throw new InsufficientStmParamCount(bl.scr, 2, par);
			this.Duration = new DInputNValue(par[1]);
		}
		public OperSleep(InputNValue l, StmBlock bl)
		{
			InitSleep();
			this.Duration = l;
			this.bl = bl;
			this.scr = bl.scr;
		}

		public StmBase Simplify(InputNValue nl)
		{
			// A static duration is checked while optimizing: a value of -5 throws at this point
			// with no script attached, instead of failing at run time.
			if (nl is SInputNValue)
			{
				int l_res = NumToInt(null, nl.res);
				if (l_res < 0) throw new InvalidSleepLengthException(null, l_res);
				return new OperConstSleep(l_res, this.bl);
			}
			// When the optimized duration is the same object, the existing statement is kept.
			if (this.Duration == nl) return this;
			return new OperSleep(nl, this.bl);
		}

		public override StmBase Optimize(HashSet<string> nvn, HashSet<string> svn)
		{
			return Simplify(Duration.Optimize(nvn, svn));
		}

		public override StmBase FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
		{
			return Simplify(Duration.FinalOptimize(nvn, svn, ovn));
		}

		public override IEnumerable<OptExprWrapper> GetAllExprs() { return this.Duration.GetAllExprs(); }

		

		public override void Save(BinaryWriter bw)
		{
			base.Save(bw);
			bw.Write((byte)6);
			// Tag bytes 6 and 1 mark this statement type in saved output.
			bw.Write((byte)1);
			Duration.Save(bw);
		}

		

		public static OperStmBase Load(BinaryReader br)
		{
			var res = new OperSleep();
			res.Duration = InputNValue.Load(br);
			return res;
		}



		public override IEnumerable<Action<ExecutingContext>> GetCalc()
		{
			// Duration must be evaluated before Calc reads Duration.res.
			return new Action<ExecutingContext>[]
			{
				this.Duration.GetCalc(),
				this.Calc
			};
		}

		public override String ToString()
		{
			return String.Format("Sleep {0}", Duration);
		}
		protected internal OperSleep()=>InitSleep();
		static OperSleep(){
		}
	}
}
