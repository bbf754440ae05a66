/*
 * Test harness for the script compiler. A directory without 0.sactd is a group: each subdirectory
 * is tested on its own thread by a fresh Copy of the tester, and the caller polls a shared counter
 * until all are done. A directory with that settings file is one test. Its settings supply the
 * main file name, the expected printed code and the expected error. The script is built and then
 * optimized ten times, each step under a time limit. The printed code is compared after both
 * steps, and exceptions are compared with the expected error text. Mismatches open dialogs that
 * can append new expectations to the settings file or halt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SysUt = PABCSystem.PABCSystem;
using System.Windows.Forms;
using StmParser; using ExprParser;
namespace Test
{
	public class TimedAction{
		public Action Action;
		public int TimeLimit;
		public void InitTimedAction(){
		}
		public TimedAction( Action _p,  int _t){
			InitTimedAction();
			Action = _p;
			TimeLimit = _t;
		}protected internal TimedAction()=>InitTimedAction();static TimedAction(){
		}
	}
	/// <summary>
	/// RunAction runs the request on one thread while SleepAndAbort waits out TimeLimit and then
	/// aborts exec_thr. exec_thr must be set before SleepAndAbort runs. res becomes true only after
	/// the full wait.
	/// </summary>
	public class ExecutionRunner{
		public TimedAction Request;
		public bool res;
		public Exception err;
		public Thread exec_thr;
		public void InitExecutionRunner(){
		}
		public void RunAction(){
			try
			{
				Request.Action ();
			}
			catch (ThreadAbortException)
			{
				
			}
			catch (Exception e)
			{
				err = e;
			}
		}
		public void SleepAndAbort(){
			SysUt.Sleep(Request.TimeLimit);
			res = true;
			exec_thr.Abort();
		}
		public ExecutionRunner()=>InitExecutionRunner();static ExecutionRunner(){
		}
	}
	/// <summary>
	/// Used for test failures whose message alone is the report; CompTester.Test prints only its
	/// Message.
	/// </summary>
	public class TesterException:Exception
	{
		public void InitTesterException(){
		}
		internal TesterException(string text):base(text)=>InitTesterException();
		protected internal TesterException()=>InitTesterException();static TesterException(){
		}
	}
	/// <summary>
	/// Each runner increments done under done_lock, and StartTesting waits until it equals the
	/// number of threads started.
	/// </summary>
	public class CompletionCounter{
		public int done;
		public object done_lock;
		public void InitCompletionCounter(){
		}
		public CompletionCounter()=>InitCompletionCounter();static CompletionCounter(){
		}
	}
	public class DirectoryJob{
		public CompletionCounter Counter;
		public string dir;
		public void InitDirectoryJob(){
			if(string.IsNullOrEmpty(dir))dir="";
		}
		public DirectoryJob()=>InitDirectoryJob();static DirectoryJob(){
		}
	}
	public class DirectoryTestRunner{
		public DirectoryJob Job;
		public Tester temp;
		public void InitDirectoryTestRunner(){
		}
		public void RunTest(){
			temp.Test(Job.dir);
			// This increment must be reached for StartTesting's wait to end; CompTester.Test
			// catches its own exceptions, so it returns here.
			lock (Job.Counter.done_lock) ++Job.Counter.done;
		}
		public DirectoryTestRunner()=>InitDirectoryTestRunner();static DirectoryTestRunner(){
		}
	}
	public class ScriptCompiler{
		public Tester Owner;
		public Script Script;
		public void InitScriptCompiler(){
		}
		/// <summary>
		/// The path comes from Owner's curr_dir and main_fname, so LoadSettings must run before
		/// this.
		/// </summary>
		public void BuildScript(){
			var pars = new MiscData.ExecParams();
			pars.SetDefaults();
			pars.SupprIO = true;
			Script = new Script(Owner.curr_dir + "/" + Owner.main_fname, pars);
		}
		public void OptimizeScript(){
			// Build and optimize are separate methods so each can be timed on its own with
			// TimeToComp.
			for (int i = 1; i <= 10; ++i)
				Script.Optimize();
		}
		public ScriptCompiler()=>InitScriptCompiler();static ScriptCompiler(){
		}
	}
	public abstract class Tester
	{
		internal string curr_dir;
		internal string sfn;//Test Settings File Name
		internal string main_fname;
		internal string exp_opt_code;//Forbiden to contain '#'
		internal string exp_comp_err;
		internal abstract Tester Copy();
		internal abstract void Test(string dir);
		/// <summary>
		/// Limit passed to Program.TimedExecute, applied separately to building and to optimizing.
		/// </summary>
		public const int TimeToComp = 2000;
		public void InitTesterDefaults(){
			if(string.IsNullOrEmpty(curr_dir))curr_dir="";
			if(string.IsNullOrEmpty(sfn))sfn="";
			if(string.IsNullOrEmpty(main_fname))main_fname="";
			if(string.IsNullOrEmpty(exp_opt_code))exp_opt_code="";
			if(string.IsNullOrEmpty(exp_comp_err))exp_comp_err="";
		}
		/// <summary>
		/// Returns true when test_dir has no 0.sactd, after all its subdirectories have been
		/// tested; nested groups recurse through each copy's Test. A group with three
		/// subdirectories starts three threads and polls every 10 until done reaches 3.
		/// </summary>
		internal bool StartTesting(string test_dir)
		{
			curr_dir = test_dir;
			sfn = test_dir + @"/0.sactd";
			var res = !File.Exists(sfn);
			if (res)
			{
				var done_obj = new CompletionCounter();
				int threads_c = 0;
				done_obj.done = 0;
				done_obj.done_lock = new object();
				foreach (var dir in Directory.EnumerateDirectories(curr_dir))
				{
					var p = new DirectoryJob();
					p.Counter = done_obj;
					p.dir = dir;
					var th_state = new DirectoryTestRunner();
					th_state.Job = p;
					// Each thread gets its own copy because curr_dir, sfn and the expectations are
					// per-test state.
					th_state.temp = Copy();
					++threads_c;
					new Thread(th_state.RunTest).Start();
				};
				while (done_obj.done < threads_c) SysUt.Sleep(10);
			}
			return res;
		}
		/// <summary>
		/// A line starting with '#' is a key, and the lines after it, up to the next line starting
		/// with '#' or " #", form its value with trailing newlines trimmed. The lines "#MainFName",
		/// "a.sac", "", "#ExpOptCode", "x", "y" give "a.sac" and "x\ny". Sections this class
		/// appends begin with " #", so they end the previous value but are not read as keys. A
		/// repeated key makes Add throw.
		/// </summary>
		internal Dictionary<string,string> GetSettingsDict()
		{
			var first_sign_in_c = false;
			var dict = new Dictionary<string, string>();//'#' in front, trimmed '\n'
			var strs = SysUt.ReadAllLines(sfn);
			for(int i = -1; ++i < strs.Length;)
			{
				var curr = strs[i];
				if (!curr.StartsWith("#"))
				{
					
					continue;
				}
				var str_arr = new StringBuilder();
				var val_name = curr;
				{
				while(true)
				{
					++i;
					if(i==strs.Length) break;
					curr = strs[i];
					// Step back so the outer loop's ++i lands on this key line.
					if (curr.StartsWith("#") || (first_sign_in_c | curr.StartsWith(" #"))){--i;break;}
					str_arr.Append(curr);str_arr.Append('\n');
				}
				}if (!val_name.StartsWith(" ")){dict.Add(val_name, str_arr.ToString().TrimEnd(new char[]{'\n'}));}
			}
			return dict;
		}
		internal virtual Dictionary<string,string> LoadSettings()
		{
			var settings = GetSettingsDict();
			// A missing key leaves null, which later means no expectation is recorded yet, unlike
			// an empty value.
			if(!settings.TryGetValue("#MainFName", out main_fname))main_fname="Main.sac";
			if(!settings.TryGetValue("#ExpOptCode", out exp_opt_code))exp_opt_code=null;
			if(!settings.TryGetValue("#ExpCompErr", out exp_comp_err))exp_comp_err=null;
			return settings;
		}
		internal Script TemplatedCompile()
		{
			Script res = null;
			try
			{
				var compiler = new ScriptCompiler();
				compiler.Owner = this;
				// A true result from TimedExecute is treated as running out of time.
				if (Program.TimedExecute(compiler.BuildScript, TimeToComp))
				{
					throw new TesterException(string.Format(@"{0}: Error, compiling took too long!{1}", curr_dir, '\n'));
				}
				// Escaping '#' keeps printed lines from being read back as settings keys.
				string str = compiler.Script.ToString().Replace("#", "\\#");
				str = str.TrimEnd('\n');
				if (exp_opt_code == null)
				{
					// With no expectation, the printed code is appended to the settings file and
					// adopted for this run.
					File.AppendAllText(sfn, "\n #ExpOptCode\n" + str + "\n");
					SysUt.Writeln(string.Format("Warning! .sactd updated for {0}", curr_dir));
					exp_opt_code = str;
				}
				else if (str != exp_opt_code)
				{
					DialogResult answer;
				
				{
					answer = MessageBox.Show(curr_dir + ":\n\n" + ("src:\n" + SysUt.ReadAllText(curr_dir + @"/" + main_fname).Trim('\n')) + ("\n\n\nexp:\n" + exp_opt_code) + ("\n\n\ngot:\n" + str) + "\n\n\nUpdate expected code?", "Wrong code", MessageBoxButtons.YesNoCancel);
				}
					// Yes appends and adopts the new code, Cancel calls Halt, and No keeps the old
					// expectation.
					switch (answer) 
					{
						case DialogResult.Yes:
							File.AppendAllText(sfn, "\n #ExpOptCode\n" + str + "\n");
							SysUt.Writeln(string.Format("%Warning! .sactd updated for {0}", curr_dir));
							exp_opt_code = str;break;
						case DialogResult.Cancel:
							SysUt.Halt();break;
						case DialogResult.No:
							
							break;
					}
				}
				if (Program.TimedExecute(compiler.OptimizeScript, TimeToComp))
				{

					throw new TesterException(string.Format(@"{0}: Error, optimizing took too long!{1}", curr_dir, '\n'));
				}
				string sv = compiler.Script.ToString().Replace("#", "\\#");
				str = sv.TrimEnd('\n');
				// The same expected text is checked again after ten optimizer passes.
				if (str != exp_opt_code)
				{
					DialogResult answer;
					
					{
						answer = MessageBox.Show(curr_dir + ":\n\n" + ("src:\n" + SysUt.ReadAllText(curr_dir + @"/" + main_fname).Trim('\n')) + ("\n\n\nexp:\n" + exp_opt_code) + ("\n\n\ngot:\n" + str) + "\n", "Wrong code after optimizing", MessageBoxButtons.OKCancel);
					}
					

					switch (answer) 
					{
						case DialogResult.Cancel:
							SysUt.Halt();
							break;
					}
				}
				res = compiler.Script;
				// A successful build is a failure when the settings expect an error.
				if (exp_comp_err!=null){
					throw new TesterException(string.Format(@"{0}: Error, expected error not found{1}", curr_dir, '\n'));
				}
			}
			catch(TesterException error)
			{
				// Caught before the general handler, so harness failures are not compared as
				// compiler errors.
				throw new TesterException(error.Message);
			}
			catch (Exception error)
			{
				// Any other exception is treated as the compiler's error and checked against the
				// expected text; res stays null.
				HandleUnexpectedException(error);
}
			
			return res;
		}
		public Tester()=>InitTesterDefaults();
		static Tester(){
		}
		public string CurrentDir{get=>curr_dir;set=>curr_dir=value;}
		public string SettingsFileName{get=>sfn;set=>sfn=value;}
		public string ExpectedOptCode{get=>exp_opt_code;set=>exp_opt_code=value;}
		public string MainFileName{get=>main_fname;set=>main_fname=value;}
		public string ExpectedCompError{get=>exp_comp_err;set=>exp_comp_err=value;}
		public void HandleUnexpectedException(Exception e){
			// The innermost exception's message is compared. A null expectation prompts for adding
			// it, an empty one gets the text appended without asking, and a different one prompts
			// with both texts. A matching text does nothing.
			var cur_err = e; while (cur_err.InnerException != null) cur_err = cur_err.InnerException; var ex_text = cur_err.Message; if (exp_comp_err == null) { 
				DialogResult answer;
				
				{
					answer = MessageBox.Show(curr_dir + ":\n\n" + ("src:\n" + SysUt.ReadAllText(curr_dir + @"/" + main_fname).Trim('\n')) + ("\n\n\ncode:\n" + exp_opt_code) + ("\n\n\nerror:\n" + e.ToString()) + "\n\n\nAdd this to expected errors?", "Unexpected Exception", MessageBoxButtons.YesNoCancel);
				}
				
				switch (answer) 
				{
					case DialogResult.Yes:
						File.AppendAllText(sfn, "\n #ExpCompErr\n" + ex_text + "\n"); SysUt.Writeln("%Warning! .sactd updated for " + (curr_dir) + ('\n'));break;
					case DialogResult.Cancel:
						SysUt.Halt();break;
					case DialogResult.No:
						
						break;
				}
			} else if (exp_comp_err == "") { File.AppendAllText(sfn, "\n #ExpCompErr\n" + ex_text + "\n"); SysUt.Writeln("Warning! .sactd updated for " + (curr_dir) + ('\n')); }else if(exp_comp_err != ex_text) { 
				DialogResult answer;
				
				{
					answer = MessageBox.Show(curr_dir + ":\n\n" + ("src:\n" + SysUt.ReadAllText(curr_dir + @"/" + main_fname).Trim('\n')) + ("\n\n\ncode:\n" + exp_opt_code) + ("\n\n\nexp:\n" + exp_comp_err) + ("\n\n\ngot:\n" + ex_text) + ("\n\n\nerror:\n" + e.ToString()) + "\n\n\nAdd this to expected errors?", "Wrong error text", MessageBoxButtons.YesNoCancel);
				}
				
				switch (answer) 
				{
					case DialogResult.Yes:
						File.AppendAllText(sfn, "\n #ExpCompErr\n" + ex_text + "\n"); SysUt.Writeln("%Warning! .sactd updated for " + (curr_dir) + ('\n'));break;
					case DialogResult.Cancel:
						SysUt.Halt();break;
					case DialogResult.No:
						
						break;
				}
			}
		}
	}
	public class CompTester : Tester
	{
		internal override Tester Copy()
		{
			return new CompTester();
		}
		internal void Test()
		{
			// Starting point when no directory is given; subdirectories are found by StartTesting.
			Test(@"TestSuite/TestComp");
		}
		internal override void Test(string dir)
		{
			try
			{
				// A group directory is fully handled inside StartTesting.
				if (StartTesting(dir)) return;
				    LoadSettings();
					TemplatedCompile();
			}
			catch (TesterException e)
			{
				SysUt.Writeln(e.Message);
			}
			catch (Exception e)
			{
				SysUt.Writeln(string.Format(@"Exception in {0}: {1}", dir, e));
			}
		}
		public void InitCompTester(){
		}
		public CompTester()=>InitCompTester();static CompTester(){
		}
	}
}
