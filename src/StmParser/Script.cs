/*
 * Loads a script made of a main file and the files it reaches, one statement per nonblank line,
 * then optimizes the statements and runs the main file. The constructor reads the files and lets
 * each statement check its single-definition rules. It then calls Optimize, which repeats const
 * inlining, typed optimizing, assignment dropping and final optimizing until a whole pass changes
 * nothing. Execute runs only the first block, passing one ExecutingContext through each
 * statement's steps in order.
 */
using ExprParser;
using StmParser_implementation______;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SysUt = PABCSystem.PABCSystem;

namespace StmParser
{
	public enum VarAccessT
	{
		/// <summary>
		/// read_only lets only the defining file assign; init_only makes a const whose value is put
		/// in place of its uses.
		/// </summary>
		none, read_only, init_only
	}

	///The statements of one file
	public class StmBlock
	{
		public Script scr;
		///Relative to the main file's folder
		public string fname;
		public List<StmBase> stms = new List<StmBase>();
		public StmBlock(Script scr, string fname)
		{
			this.scr = scr;
			this.fname = fname;
		}
	}

	///Variables of one run
	public class ExecutingContext
	{
		public Script scr;
		public Dictionary<string, double> nvs = new Dictionary<string, double>();
		public Dictionary<string, string> svs = new Dictionary<string, string>();
		public ExecutingContext(Script scr)
		{
			this.scr = scr;
		}
		///A number or a string; null removes the variable
		public void SetVar(string name, object val)
		{
			// A name lives in at most one of the two maps, and a value that is neither a double
			// nor a string leaves it in none.
			nvs.Remove(name);
			svs.Remove(name);
			if (val is double d) nvs[name] = d;
			else if (val is string s) svs[name] = s;
		}
	}

	public class Script
	{
		///Where Output writes
		public Action<string> otp;
		public MiscData.ExecParams settings;
		///The main file's first
		public List<StmBlock> blocks = new List<StmBlock>();
		private readonly string dir;
		private readonly Dictionary<string, object> consts = new Dictionary<string, object>();
		/// <summary>
		/// Maps a name to its type, access and defining file; a later AddSngDef for the same name
		/// replaces the entry.
		/// </summary>
		private readonly Dictionary<string, (bool is_num, VarAccessT access, string fname)> sngdefs = new Dictionary<string, (bool, VarAccessT, string)>();

		public Script(string fname, MiscData.ExecParams ep)
		{
			settings = ep;
			dir = Path.GetDirectoryName(Path.GetFullPath(fname));
			ReadFile(null, Path.GetFileName(fname));
			foreach (var bl in blocks)
				foreach (var stm in bl.stms) stm.CheckSngDef();
			Optimize();
		}

		///Reads fname, relative to the main file's folder, unless it was read already
		public void ReadFile(object context, string fname)
		{
			var path = Path.GetFullPath(Path.Combine(dir, fname));
			// Files are compared by full path, so one reached twice under any relative name is
			// read once. The block is added before its lines are read, so a call for the same path
			// during the read returns at once.
			if (blocks.Any(b => Path.GetFullPath(Path.Combine(dir, b.fname)) == path)) return;
			var bl = new StmBlock(this, fname);
			blocks.Add(bl);
			foreach (var line in SysUt.ReadAllLines(path))
			{
				if (string.IsNullOrWhiteSpace(line)) continue;
				// Splits at spaces outside quotes and brackets, so "x=(a + b)" stays one word.
				var par = ExprParser_implementation______.ExprParser_implementation______.SmartSplit(line.Trim(), " ", -1);
				// Lowercased only to pick the statement; the assignment below splits the original
				// par[0], so the variable keeps its case.
				var name = par[0].ToLower();
				StmBase stm;
				if (name == "!fref")
				{
					DrctFRef.Create(bl, par);
					continue;
				}
				if (name == "!sngdef")
				{
					SingleDefDirective.Create(bl, par);
					continue;
				}
				if (name.StartsWith("!")) throw new UnknownStmException(par[0]);
				if (name.Contains("="))
				{
					// At most two parts, split at the first top-level =.
					var p = ExprParser_implementation______.ExprParser_implementation______.SmartSplit(par[0], "=", 2);
					stm = new ExprStm(p[0], OptExprWrapper.FromExpr(Expr.FromString(p[1]), null), bl);
				}
				else if (name == "output") stm = new OperOutput(bl, par);
				else if (name == "sleep") stm = new OperSleep(bl, par);
				else if (name == "random") stm = new OperRandom(bl, par);
				else throw new UnknownStmException(par[0]);
				stm.bl = bl;
				stm.scr = this;
				bl.stms.Add(stm);
			}
		}

		public void AddSngDef(string name, bool is_num, object val, VarAccessT access, string fname)
		{
			sngdefs[name] = (is_num, access, fname);
			// Only init_only values are inlined, through ReplaceAllConstsFor.
			if (access == VarAccessT.init_only) consts[name] = val;
		}
		///Throws when vname is a const, or readonly and defined in a file other than fname
		public void CheckCanOverride(string vname, string fname)
		{
			if (!sngdefs.TryGetValue(vname, out var def)) return;
			if (def.access == VarAccessT.init_only) throw new ConstOverrideException(vname);
			if (def.access == VarAccessT.read_only && def.fname != fname) throw new ReadonlyOverrideException(vname, def.fname);
		}
		///Puts the value of each const that oe uses in its place; true when any was
		public bool ReplaceAllConstsFor(OptExprWrapper oe)
		{
			var res = false;
			foreach (var c in consts)
				if (oe.DoesUseVar(c.Key))
				{
					oe.ReplaceVar(c.Key, OptExprBase.LiteralOf(c.Value), new string[0], new string[0], new string[0]);
					res = true;
				}
			return res;
		}
		private HashSet<string> SngDefNames(bool is_num)
		{
			return new HashSet<string>(sngdefs.Where(d => d.Value.is_num == is_num).Select(d => d.Key));
		}
		///Replaces each statement of bl by f of it; true when any changed
		private static bool Replace(StmBlock bl, Func<StmBase, StmBase> f)
		{
			var old = bl.stms;
			bl.stms = old.Select(f).ToList();
			// True when f returned any statement that Equals judges different from the one it got.
			return !bl.stms.SequenceEqual(old);
		}
		///Drops the assignments whose value can be put in place of their uses; true when any was
		private static bool DropAssignments(StmBlock bl)
		{
			var count = bl.stms.Count;
			for (int i = 0; i < bl.stms.Count; ++i)
			{
				var e = bl.stms[i] as ExprStm;
				if (e == null) continue;
				var uses = new List<Tuple<StmBase, OptExprWrapper>>();
				var rewritten = false;//a variable that e reads
				var must_stay = false;
				foreach (var stm in bl.stms.Skip(i + 1))
				{
					var f = new StmRewriteFilter();
					f.Statement = stm;
					var used = stm.GetAllExprs().Where(x => x.DoesUseVar(e.vname)).Select(f.PairWithFilter).ToList();
					// Once one of e's inputs has been reassigned, inlining e into a later use
					// would read the new value, so e must stay.
					must_stay |= rewritten && used.Count != 0;
					uses.AddRange(used);
					rewritten |= e.e.n_vars_names.Any(f.RewritesVariable) || e.e.s_vars_names.Any(f.RewritesVariable) || e.e.o_vars_names.Any(f.RewritesVariable);
					// Uses end at the first statement that reassigns the variable itself, because
					// later ones see the new value.
					if (stm.DoesRewriteVar(e.vname)) break;
				}
				var main = e.e.GetMain();
				// The assignment is kept when a use must stay, or when it is used and its value is
				// neither a literal nor a variable; an unused one is dropped. Example: "a=2"
				// followed by "b=a*3" puts 2 in place of a and drops the first.
				if (must_stay || uses.Count != 0 && !(main is IOptLiteralExpr || main is IOptVarExpr)) continue;
				foreach (var u in uses) u.Item2.ReplaceVar(e.vname, e.e);
				var filter = new ExprStmFilter();
				filter.Target = e;
				bl.stms = bl.stms.Where(filter.IsNotTarget).ToList();
				// Revisits this index, which now holds the next statement.
				--i;
			}
			return bl.stms.Count != count;
		}
		///Until nothing changes: consts, optimizing with known types, dropping assignments, final optimizing
		public void Optimize()
		{
			var changed = true;
			while (changed)
			{
				// One pass covers every block, and any change starts another pass, so the loop
				// stops at a fixed point.
				changed = false;
				foreach (var bl in blocks)
				{
					foreach (var stm in bl.stms)
						foreach (var e in stm.GetAllExprs()) changed |= ReplaceAllConstsFor(e);
					var nvn = SngDefNames(true);
					var svn = SngDefNames(false);
					changed |= Replace(bl, stm => stm.Optimize(nvn, svn));
					changed |= DropAssignments(bl);
					nvn = SngDefNames(true);
					svn = SngDefNames(false);
					var ovn = new HashSet<string>();
					changed |= Replace(bl, stm => stm.FinalOptimize(nvn, svn, ovn));
				}
			}
		}

		///Runs the main file
		public void Execute()
		{
			var ec = new ExecutingContext(this);
			// Only the main file's statements run, and null steps are skipped.
			foreach (var stm in blocks[0].stms)
			{
				foreach (var a in stm.GetCalc())
					if (a != null) a(ec);
			}
		}

		public override string ToString()
		{
			var res = new StringBuilder();
			foreach (var bl in blocks)
			{
				res.Append(" (file " + bl.fname + ")\n");
				foreach (var stm in bl.stms) res.Append(stm + "\n");
			}
			return res.ToString();
		}
	}
}
