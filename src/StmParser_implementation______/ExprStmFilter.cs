/*
 * Stores a Target statement; IsNotTarget is true for every other statement, so it can filter that
 * one out.
 */
namespace StmParser_implementation______
{
	public class ExprStmFilter
	{
		public StmParser.ExprStm Target;
		public void InitExprStmFilter(){
		}
		public ExprStmFilter()=>InitExprStmFilter();static ExprStmFilter(){
		}
		public bool IsNotTarget( StmParser.StmBase s){
			return s!=Target;
		}
	}
}
