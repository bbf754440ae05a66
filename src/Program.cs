using System;
using System.Threading;
using SysUt = PABCSystem.PABCSystem;

namespace Test
{
	public static class Program
	{
		///Runs p with a time limit of t ms; true when time ran out. Rethrows p's error as the inner exception
		public static bool TimedExecute(Action p, int t)
		{
			var runner = new ExecutionRunner();
			runner.Request = new TimedAction(p, t);
			runner.exec_thr = new Thread(runner.RunAction);
			var timer = new Thread(runner.SleepAndAbort);
			runner.exec_thr.Start();
			timer.Start();
			// The timer is aborted only after p ends, then joined, so it cannot act once this
			// returns.
			runner.exec_thr.Join();
			timer.Abort();
			timer.Join();
			// p's error becomes the inner exception of an exception with an empty message.
			if (runner.err != null) throw new Exception("", runner.err);
			return runner.res;
		}

		public static void Main()
		{
			try
			{
				new CompTester().Test();
				SysUt.Writeln("Testing done");
			}
			catch (Exception e)
			{
				SysUt.Writeln("General error: " + e);
			}
		}
	}
}
