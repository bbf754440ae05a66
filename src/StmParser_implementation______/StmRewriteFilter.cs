/*
 * Binds one Statement so its methods can act as delegates. RewritesVariable asks whether the
 * statement overwrites a name, and PairWithFilter pairs it with an expression.
 */
using System;
namespace StmParser_implementation______
{
	public class StmRewriteFilter
	{
		public StmParser.StmBase Statement;
		public void InitStmRewriteFilter(){
		}
		public StmRewriteFilter()=>InitStmRewriteFilter();static StmRewriteFilter(){
		}
		public bool RewritesVariable( string vn){
			return Statement.DoesRewriteVar(vn);
		}
		public Tuple<StmParser.StmBase,ExprParser.OptExprWrapper> PairWithFilter( ExprParser.OptExprWrapper e){
			return Tuple.Create(Statement, e);
		}
	}
}
