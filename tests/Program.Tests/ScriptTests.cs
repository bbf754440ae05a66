/*
 * Compiles small SAC scripts written to a new temp folder and checks several things: the listing
 * from Script.ToString, run output, compile errors, the optimizer, and binary save/load of
 * statements. Compile always writes lib.sac beside Main.sac so that "!FRef" has a target. Run
 * collects each Output text through the otp delegate during Execute.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using StmParser;
using Xunit;

namespace Program.Tests
{
	public class ScriptTests
	{
		///Writes Main.sac and lib.sac to a new folder and compiles Main.sac
		internal static Script Compile(string main, string lib = "")
		{
			var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "lib.sac"), lib);
			File.WriteAllText(Path.Combine(dir, "Main.sac"), main);
			return new Script(Path.Combine(dir, "Main.sac"), new MiscData.ExecParams());
		}

		private static List<string> Run(Script scr)
		{
			var res = new List<string>();
			// otp must be set before Execute, since Output passes its text to it.
			scr.otp = res.Add;
			scr.Execute();
			return res;
		}

		[Fact]
		public void CompilesEachFileOnceAndListsItsCode()
		{
			var scr = Compile("!FRef \"lib.sac\"\n\nOutput \"a b\"+(1 + 2)\nRandom r\nOUTPUT r\n!fref \"lib\"+\".sac\"",
				"!FRef \"Main.sac\"\n!SngDef k=num:const=2*3\nSleep k");
			// Each file is listed once although lib refers back to Main and Main refers to lib
			// twice, the second time through a constant string sum; the constant k = 2*3 folds to
			// Sleep 6.
			Assert.Equal(" (file Main.sac)\nOutput \"a b3\" //Const\nRandom r //Const\nOutput Str((r+%Num))\n (file lib.sac)\nSleep 6 //Const\n", scr.ToString());
		}

		[Fact]
		public void RunsOutputSleepRandomAndAssignments()
		{
			// r*0+50 still depends on the random r, so the 50 ms sleep happens at run time, which
			// the elapsed-time check confirms.
			var scr = Compile("Random r\nOutput r\nn=r*0+50\nSleep n\ny=\"a\"+r\nOutput y");
			var watch = Stopwatch.StartNew();
			var otp = Run(scr);
			Assert.True(watch.ElapsedMilliseconds >= 50);
			var r = double.Parse(otp[0], CultureInfo.InvariantCulture);
			Assert.True(r >= 0 && r < 1);
			// y joins "a" to the same number text that the first Output printed.
			Assert.Equal(new[] { otp[0], "a" + otp[0] }, otp);
		}

		[Fact]
		public void NegativeSleepComputedAtRunTimeThrows()
		{
			// -r-1 lies in (-2, -1], always negative but known only at run time, unlike "Sleep
			// -5", which fails while compiling.
			Assert.Throws<InvalidSleepLengthException>(() => Run(Compile("Random r\nSleep -r-1")));
		}

		[Theory]
		[InlineData("Foo 1", typeof(UnknownStmException))]
		[InlineData("!Foo 1", typeof(UnknownStmException))]
		[InlineData("Output", typeof(InsufficientStmParamCount))]
		[InlineData("Output 1+", typeof(ExprParser.ExprParseException))]
		[InlineData("!SngDef x=int", typeof(InvalidVarTypeException))]
		[InlineData("!SngDef x=num:write", typeof(InvalidVarAccessTypeException))]
		[InlineData("!SngDef x=num:const", typeof(InvalidUseOfConstDefException))]
		[InlineData("!SngDef x=num:const=y", typeof(ConstExprExpectedException))]
		[InlineData("!SngDef x=num:const=\"a\"", typeof(VarDefOtherTException))]
		[InlineData("!FRef \"lib.sac\"\n!SngDef x=num:const=1+c", typeof(ExprParser.ValueCannotBeStr), "!SngDef c=str:const=\"a\"")]
		[InlineData("!FRef f", typeof(ConstExprExpectedException))]
		[InlineData("!SngDef x=num:const=1\nRandom x", typeof(ConstOverrideException))]
		[InlineData("!SngDef x=str:const=\"a\"\nx=\"b\"", typeof(ConstOverrideException))]
		[InlineData("!FRef \"lib.sac\"\nt=1", typeof(ReadonlyOverrideException), "!SngDef t=num:readonly")]
		[InlineData("Sleep -5", typeof(InvalidSleepLengthException))]
		[InlineData("Sleep 1/0", typeof(OverflowException))]
		[InlineData("x=\"a\"\nSleep x", typeof(ExprParser.ConflictingExprTypesException))]
		public void CompileErrors(string main, Type error, string lib = "")
		{
			// IsType demands the exact exception type, not a subclass; the lib argument supplies
			// definitions for the cases that reference lib.sac.
			Assert.IsType(error, Record.Exception(() => Compile(main, lib)));
		}

		[Fact]
		public void ReadonlyIsSetInItsOwnFile()
		{
			// A readonly variable may be set in the file that defines it, and the assignment then
			// folds into the Output.
			Assert.Equal(" (file Main.sac)\nOutput \"a\" //Const\n", Compile("!SngDef t=str:readonly\nt=\"a\"\nOutput t").ToString());
		}

		[Theory]
		//an unused assignment goes, a literal or a lone variable goes into its uses
		[InlineData("x=1\nRandom r\ny=r\nz=r*2\nOutput x+y", "Random r //Const\nOutput Str((1)+((r+%Num)))")]
		//an assignment whose variable changes before a use stays
		[InlineData("Random x\ny=x\nRandom x\nOutput y\nOutput x", "Random x //Const\ny=(x+%Num)\nRandom x //Const\nOutput Str((y+%Num))\nOutput Str((x+%Num))")]
		//one read by an expression that is not simple stays; the variable's type flows on
		[InlineData("Random x\ny=x*2\nOutput y+1\nOutput s", "Random x //Const\ny=((x+%Num))*(2)\nOutput Str(((y+%Num))+(1))\nOutput \"\" //Const")]
		//a value read before a later assignment is the old one
		[InlineData("Random x\nx=x+1\nOutput x\nx=\"s\"\nOutput x", "Random x //Const\nx=((x+%Num))+(1)\nOutput Str((x+%Num))\nOutput \"s\" //Const")]
		public void OptimizeDropsAssignmentsThatCanGo(string main, string code)
		{
			var scr = Compile(main);
			// Compile already applies these drops, and the second check shows a further Optimize
			// call changes nothing.
			Assert.Equal(" (file Main.sac)\n" + code + "\n", scr.ToString());
			scr.Optimize();
			Assert.Equal(" (file Main.sac)\n" + code + "\n", scr.ToString());
		}

		[Fact]
		public void SavedStatementsLoadAndRunTheSame()
		{
			var scr = Compile("Random r\nOutput r\nOutput \"c\"\nSleep r\nSleep 1\ny=r*2\nOutput y");
			// Block 0 holds the statements of Main.sac.
			var stms = scr.blocks[0].stms;
			var stream = new MemoryStream();
			foreach (var stm in stms) stm.Save(new BinaryWriter(stream));
			stream.Position = 0;
			var br = new BinaryReader(stream);
			// Statements are read back in save order from the one shared stream; LoadStm picks
			// each concrete statement type.
			scr.blocks[0].stms = stms.Select(s => StmBase.LoadStm(br)).ToList();
			Assert.Equal(stms.Select(s => s.ToString()), scr.blocks[0].stms.Select(s => s.ToString()));
			// Constant arguments give the const variants OperConstOutput and OperConstSleep, while
			// y=r*2 stays an ExprStm.
			Assert.Equal(new[] { "OperRandom", "OperOutput", "OperConstOutput", "OperSleep", "OperConstSleep", "ExprStm", "OperOutput" },
				scr.blocks[0].stms.Select(s => s.GetType().Name));
			var otp = Run(scr);
			Assert.Equal("c", otp[1]);
			// The doubled value is compared to 9 decimal places, since both numbers come back
			// through their printed text.
			Assert.Equal(2 * double.Parse(otp[0], CultureInfo.InvariantCulture), double.Parse(otp[2], CultureInfo.InvariantCulture), 9);
		}
	}
}
