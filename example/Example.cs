using System;
using System.Collections.Generic;
using ExprParser;
using StmParser;

namespace Example
{
	public static class Example
	{
		public static void Main(string[] args)
		{
			//Compile a .sac file, print its optimized code, run it
			var scr = new Script(args[0], new MiscData.ExecParams());
			Console.Write(scr);
			scr.otp = Console.WriteLine;
			scr.Execute();

			//Evaluate one expression with a variable
			var e = OptExprWrapper.FromExpr(Expr.FromString("(x+1)*2"), null);
			var nvs = new Dictionary<string, double> { { "x", 4 } };
			Console.WriteLine("{0} with x=4 is {1}", e, e.Calc(nvs, new Dictionary<string, string>()));
		}
	}
}
