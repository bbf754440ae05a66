/*
 * Checks the expression library from text to result: parsing, evaluation, type-driven
 * optimization, variable replacement and binary save/load. Each test parses with Expr.FromString
 * and wraps the tree through OptExprWrapper.FromExpr. It then calls Calc, Optimize, FinalOptimize,
 * ReplaceVar or Save/Load on the wrapper and compares the outcome with expected ToString or
 * DebugStr text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ExprParser;
using Xunit;

namespace Program.Tests
{
	public class ExprTests
	{
		/// <summary>
		/// The numeric table that Calc reads; with x = 5, "(1+2)*x" traces to 3*5 = 15.
		/// </summary>
		private static readonly Dictionary<string, double> nvs = new Dictionary<string, double> { { "x", 5 } };
		/// <summary>
		/// The string table; "u" is in neither table, and the cases "u+1" giving "1" and "u+s"
		/// giving "b" expect an unset name to add nothing.
		/// </summary>
		private static readonly Dictionary<string, string> svs = new Dictionary<string, string> { { "s", "b" } };

		/// <summary>
		/// When given, conv is handed to FromExpr to rewrite the wrapped tree; one case uses it to
		/// demand a numeric result.
		/// </summary>
		private static OptExprWrapper Parse(string text, Func<OptExprBase, OptExprBase> conv = null)
		{
			return OptExprWrapper.FromExpr(Expr.FromString(text), conv);
		}

		[Theory]
		[InlineData("1+2*3", "7")]
		[InlineData("(1+2)*x", "15")]
		[InlineData("10-4/2-1", "7")]
		[InlineData("-x+1", "-4")]
		[InlineData("x/2/5", "0.5")]
		[InlineData("\"a\"+x", "a5")]
		[InlineData("s+\"+(x)\"+x", "b+(x)5")]
		[InlineData("u+1", "1")]
		[InlineData("u+s", "b")]
		public void Evaluates(string text, string res)
		{
			// ObjToStr turns the number or string result into comparable text; "x/2/5" is expected
			// to read left to right: 5/2 = 2.5, then 2.5/5 = 0.5.
			Assert.Equal(res, OptExprBase.ObjToStr(Parse(text).Calc(nvs, svs)));
		}

		[Fact]
		public void StringsAreRefusedWhereNumbersMustBe()
		{
			Assert.Throws<ValueCannotBeStr>(() => Parse("s*2").Calc(nvs, svs));
			Assert.Throws<ValueCannotBeStr>(() => Parse("s", o => OptExprBase.AsDefinitelyNumExpr(o, null)).Calc(nvs, svs));
			Assert.Throws<StrSubtractionException>(() => Parse("s-x").Calc(nvs, svs));
			// A string coming from a variable is refused only by Calc, but a string literal in a
			// product is refused as soon as the expression is wrapped.
			Assert.Throws<ConflictingExprTypesException>(() => Parse("\"a\"*2"));
			Assert.Throws<ValueCannotBeStr>(() => Parse("(\"a\"+1)*2"));
		}

		[Fact]
		public void OptimizesWithTypesKnownFromOutside()
		{
			Assert.Equal("14", Parse("2*(3+4)").ToString());
			var e = Parse("x+y");
			Assert.Equal("(x)+(y)", e.ToString());
			var n = e.Optimize(new HashSet<string> { "x", "y" }, new HashSet<string>());
			// Declaring x and y numeric wraps each read in the "+%Num" form.
			Assert.Equal("((x+%Num))+((y+%Num))", n.DebugStr);
			Assert.Equal(3.0, n.Calc(new Dictionary<string, double> { { "x", 1 }, { "y", 2 } }, svs));
			var f = e.FinalOptimize(new HashSet<string> { "x" }, new HashSet<string>(), new HashSet<string>());
			// With only x known, y becomes null, and Calc then gives 1, so the dropped term counts
			// as nothing.
			Assert.Equal("((x+%Num))+(null)", f.ToString());
			Assert.Equal(1.0, f.Calc(new Dictionary<string, double> { { "x", 1 } }, svs));
			Assert.Throws<ConflictingExprTypesException>(() => n.Optimize(new HashSet<string>(), new HashSet<string> { "x" }));
			Assert.Throws<ConflictingExprTypesException>(() => Parse("x*2").Optimize(new HashSet<string>(), new HashSet<string> { "x" }));
		}

		[Fact]
		public void ReplacesAVariable()
		{
			var e = Parse("x*y");
			e.ReplaceVar("x", Parse("2+s"));
			// The replacement sits in a product, so it is wrapped in DeflyNum; s is then read from
			// the numeric table: (2+1)*2 = 6.
			Assert.Equal("(DeflyNum((2)+(s)))*((y+%Num))", e.ToString());
			Assert.Equal(6.0, e.Calc(new Dictionary<string, double> { { "s", 1 }, { "y", 2 } }, svs));
		}

		[Fact]
		public void SavedExpressionLoadsAndComputesTheSame()
		{
			var e = Parse("\"n=\"+(x-1)*2/y+s");
			var stream = new MemoryStream();
			e.Save(new BinaryWriter(stream));
			stream.Position = 0;
			var loaded = OptExprWrapper.Load(new BinaryReader(stream));
			Assert.Equal(e.ToString(), loaded.ToString());
			var vars = new Dictionary<string, double> { { "x", 3 }, { "y", 4 } };
			Assert.Equal(e.Calc(vars, svs), loaded.Calc(vars, svs));
		}

		[Theory]
		[InlineData("")]
		[InlineData("1+")]
		[InlineData("*2")]
		[InlineData("\"abc")]
		[InlineData("(1+2")]
		[InlineData("2$3")]
		public void UnparsableTextIsQuoted(string text)
		{
			// Every parse error must quote the whole input in double quotes, the empty input
			// included.
			Assert.Contains("\"" + text + "\"", Assert.Throws<ExprParseException>(() => Expr.FromString(text)).Message);
		}
	}
}
