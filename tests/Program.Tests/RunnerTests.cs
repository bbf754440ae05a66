/*
 * Exercises the test runner from the Test namespace: the run over the shipped suite, a case whose
 * .sactd file is empty, and the timeout helper. Console output is captured by swapping Console.Out
 * for a StringWriter.
 */
using System;
using System.IO;
using System.Threading;
using Test;
using Xunit;

namespace Program.Tests
{
	public class RunnerTests
	{
		private static string Capture(Action a)
		{
			var old = Console.Out;
			var res = new StringWriter();
			Console.SetOut(res);
			try
			{
				a();
			}
			finally
			{
				// Restoring in finally keeps later tests writing to the real console even when the
				// action throws.
				Console.SetOut(old);
			}
			return res.ToString();
		}

		[Fact]
		public void PrintsOnlyTheClosingLineOverTheShippedSuite()
		{
			var dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!Directory.Exists(Path.Combine(dir, "TestSuite"))) dir = Path.GetDirectoryName(dir);
			var old = Environment.CurrentDirectory;
			Environment.CurrentDirectory = dir;
			try
			{
				Assert.Equal("Testing done" + Environment.NewLine, Capture(Test.Program.Main));
			}
			finally
			{
				Environment.CurrentDirectory = old;
			}
		}

		[Fact]
		public void ProposesTheCodeOfACaseWithNoExpectation()
		{
			var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "Main.sac"), "Output 1");
			// An empty expectation file makes the runner warn and write the compiled listing into
			// it, with Output 1 folded to a constant string.
			File.WriteAllText(Path.Combine(dir, "0.sactd"), "");
			Assert.Contains("Warning! .sactd updated for " + dir, Capture(() => new CompTester().Test(dir)));
			Assert.Equal("\n #ExpOptCode\n (file Main.sac)\nOutput \"1\" //Const\n", File.ReadAllText(Path.Combine(dir, "0.sactd")));
		}

		[Fact]
		public void TimedExecuteStopsOnTimeAndRethrows()
		{
			// True means the action ran past the limit and false means it finished; an exception
			// from the action comes back as InnerException of a plain Exception.
			Assert.True(Test.Program.TimedExecute(() => Thread.Sleep(10000), 100));
			Assert.False(Test.Program.TimedExecute(() => { }, 10000));
			var e = Assert.Throws<Exception>(() => Test.Program.TimedExecute(() => throw new InvalidOperationException("inner"), 10000));
			Assert.Equal("inner", e.InnerException.Message);
		}
	}
}
