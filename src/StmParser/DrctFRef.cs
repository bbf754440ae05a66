/*
 * Directive that loads files named by its arguments. Each argument after the first is parsed and
 * optimized as an expression, must reduce to a literal, and its text is passed to the script's
 * ReadFile.
 */
using ExprParser;
using System.Linq;

namespace StmParser
{
    public sealed class DrctFRef : DrctStmBase
    {
        public static void Create(StmBlock bl, string[] par)
        {
            foreach (var curr in par.Skip(1))
            {
                var opt_expr = ((OptExprWrapper.FromExpr(Expr.FromString(curr), null)
                    .GetMain()).Optimize() as OptExprBase);
                // A non-literal here means the name would depend on run-time values, so it is
                // rejected while the script is still being built.
                if (!(opt_expr is IOptLiteralExpr))
                    throw new ConstExprExpectedException(curr, opt_expr);
                bl.scr.ReadFile(null, ObjToStr(opt_expr.GetRes()));
            }
        }public DrctFRef()=>InitFileReference();static DrctFRef(){
		}
		public void InitFileReference(){
		}
	}
}
