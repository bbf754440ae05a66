/*
 * Holds one optimized expression tree together with three name lists and three value arrays that
 * bind its variables by position, plus numeric and string check dictionaries. A call to CalcN,
 * CalcS or Calc goes through StartCalc, which validates the check keys, copies the caller's
 * dictionaries into the value arrays by index and runs the combined delegate built by ResetCalc;
 * the result is then read from the tree. Optimize, FinalOptimize and ReplaceVar share one
 * pipeline: unfix with the current names, retype names, deduce types, allocate fresh value arrays,
 * fix, optimize, then ClampLists and ResetCalc. Save and Load write and read the same sequence of
 * counts and names, followed by the tree. The three sealed subclasses differ only in the static
 * type of Main and in how the result is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ExprParser;
using ExprParser_implementation______;

namespace ExprParser
{
    ///Базовый класс для хранения и вызова одного оптимизированого выражения
    public abstract class OptExprWrapper
    {
        ///Переменные типа double
        public string[] n_vars_names;
        ///Переменные типа string
        public string[] s_vars_names;
        ///Переменные типа object
        public string[] o_vars_names;
        
        ///Внутренний обработчик
        public CalcHandler MainCalcProc;
        
        ///Проверки контекста для переменных типа double
        public Dictionary<string, ExprContextArea> NumChecks;
        ///Проверки контекста для переменных типа string
        public Dictionary<string, ExprContextArea> StrChecks;
        
        ///Значения переменных типа double
        public double[] n_vars;
        ///Значения переменных типа string
        public string[] s_vars;
        ///Значения переменных типа object
        public object[] o_vars;
        
        ///Основное оптимизированное выражение
        public abstract OptExprBase GetMain();
        ///Вызвать это выражение, передав все его переменные
        public abstract object Calc(Dictionary<string, double> n_vars, Dictionary<string, string> s_vars);
        ///Перезаписать ОВ
        public abstract void SetMain(OptExprBase Main);
        
        ///Внутренняя заготовка конструктора
        public void InitChecks()
        {
            // Both dictionaries start empty. Their keys are the names StartCalc rejects when they
            // arrive in the dictionary of the other type. Save writes only the keys, and Load
            // restores every value as null.
            NumChecks = new Dictionary<string, ExprContextArea>();
            StrChecks = new Dictionary<string, ExprContextArea>();
        }
        ///Проверить, используется ли переменная vn в этом выражении
        public bool DoesUseVar(string vn)
        {
            // A name counts as used if it appears in any of the three binding lists, so the answer
            // reflects the lists left by the last Load, optimization or replacement.
            return n_vars_names.Contains(vn) ||
                s_vars_names.Contains(vn) ||
                o_vars_names.Contains(vn);
        }
        ///Обновить внутренний MainCalcProc
        public void ResetCalc()
        {
            // GetCalc supplies the tree's delegates, and Delegate.Combine chains them into one
            // multicast delegate that runs them in array order. When there are no delegates,
            // Combine returns null, so MainCalcProc becomes null and StartCalc skips the call.
            var Combined = Delegate.Combine(GetMain().GetCalc().Cast<Delegate>().ToArray()) as Action;
            // Wrapping the chain in a CalcHandler lets StartCalc run every step with a single
            // invocation.
            MainCalcProc = Combined != null ? new CalcHandler(Combined.Invoke) : null;
        }
        
        ///Внутренняя заготовка конструктора
        public OptExprWrapper() => InitChecks();
        
        ///Повторно оптимизировать это выражение
        public OptExprWrapper Optimize(HashSet<string> gnvn, HashSet<string> gsvn)
        {
            
            // gsvn is passed first and gnvn second; the loops below read the sets back through
            // Filter.gnvn and Filter.gsvn.
            var Filter = new VarNameFilter(gsvn, gnvn);
            
            
            // Called with the current name lists, before any of them are replaced.
            var NewMainProg = GetMain().UnFixVarExprs(n_vars_names, s_vars_names, o_vars_names);
            // A name this expression types as double may not be one that Filter reports as a
            // string variable, and the next check covers the mirror case. Either conflict stops
            // the method before any new state is built.
            if (n_vars_names.Any(Filter.IsStrVar))
            {
                throw new ConflictingExprTypesException(typeof(double), typeof(string));
            }
            if (s_vars_names.Any(Filter.IsNumVar))
            {
                throw new ConflictingExprTypesException(typeof(string), typeof(double));
            }
            
            // Copies of the check keys with null values. DeduseVarsTypes receives these fresh
            // dictionaries, so this wrapper's own NumChecks and StrChecks are not passed to it.
            var NewNumChecks = NumChecks.ToDictionary(a=>a.Key, a=>(ExprContextArea)null);
            var NewStrChecks = StrChecks.ToDictionary(a=>a.Key, a=>(ExprContextArea)null);
            
            // Output sets filled by DeduseVarsTypes; their sizes fix the lengths of the new value
            // arrays.
            var NewNvars = new HashSet<string>();
            HashSet<string> NewSvars = new HashSet<string>();
            HashSet<string> NewOvars = new HashSet<string>();
            
            // Working copies of the current typing, adjusted below by the global name sets before
            // deduction.
            var Nvars = n_vars_names.ToHashSet();
            var Svars = s_vars_names.ToHashSet();
            var Ovars = o_vars_names.ToHashSet();
            
            var nvn = "";
            // Each globally numeric name moves out of the object set into the numeric set, and a
            // name already typed as string throws. Example: Ovars {x} with global numeric {x} ends
            // as Nvars {x} and an empty Ovars.
            foreach (var NvnItem in Filter.gnvn)
            {
                nvn = NvnItem;
                if (Svars.Contains(nvn))
                {
                    throw new ConflictingExprTypesException(null, null);
                }
                Ovars.Remove(nvn);
                Nvars.Add(nvn);
            }
            var svn = "";
            // This loop runs after the numeric one, so a name present in both global sets is
            // already in Nvars here and throws.
            foreach (var SvnItem in Filter.gsvn)
            {
                svn = SvnItem;
                if (Nvars.Contains(svn))
                {
                    throw new ConflictingExprTypesException(null, null);
                }
                Ovars.Remove(svn);
                Svars.Add(svn);
            }
            
            // Deduction starts from the adjusted sets, with the global sets as known types and an
            // empty known-object set. It writes into NewNvars, NewSvars, NewOvars and the fresh
            // check dictionaries.
            NewMainProg.DeduseVarsTypes(Nvars, Svars, Ovars, Filter.gnvn, Filter.gsvn, new HashSet<string>(), NewNvars, NewSvars, NewOvars, true, true, NewNumChecks, NewStrChecks);
            
            // Fresh value arrays get one slot per deduced name, with the same defaults StartCalc
            // writes for missing inputs: 0.0, "" and null.
            var NewNvarsValues = PABCSystem.PABCSystem.ArrFill(NewNvars.Count, 0.0);
            var NewSvarsValues = PABCSystem.PABCSystem.ArrFill(NewSvars.Count, "");
            var NewOvarsValues = PABCSystem.PABCSystem.ArrFill(NewOvars.Count, (object)null);
            
            // Each set is turned into an array once. The index a name gets here is the index used
            // by FixVarExprs and stored in the result's name lists.
            var a = NewNvars.ToArray();
            var b = NewSvars.ToArray();
            var c = NewOvars.ToArray();
            
            // Fixing uses the same arrays that are stored on the result, which is what lets
            // StartCalc feed values to the tree by index.
            NewMainProg = NewMainProg.FixVarExprs(NewNvarsValues, NewSvarsValues, NewOvarsValues, a, b, c);
            NewMainProg = NewMainProg.Optimize();
            
            OptExprWrapper Result;
            
            // If the optimized tree is the same as the current one, this wrapper is returned as
            // is, and the new arrays, names and checks are dropped.
            if (NewMainProg.IsSame(GetMain()))
            {
                Result = this;
            }
            else
            {
                // The wrapper kind follows the runtime type of the new tree: numeric is tested
                // first, then string, and anything else becomes an object wrapper.
                if (NewMainProg as OptNExprBase != null)
                {
                    Result = new OptNExprWrapper(NewMainProg as OptNExprBase);
                }
                else if (NewMainProg as OptSExprBase != null)
                {
                    Result = new OptSExprWrapper(NewMainProg as OptSExprBase);
                }
                else
                {
                    Result = new OptOExprWrapper(NewMainProg as OptOExprBase);
                }
                
                // The result receives the deduced checks and exactly the names and arrays the tree
                // was fixed with, in the same order.
                Result.NumChecks = NewNumChecks;
                Result.StrChecks = NewStrChecks;
                
                Result.n_vars_names = a;
                Result.s_vars_names = b;
                Result.o_vars_names = c;
                Result.n_vars = NewNvarsValues;
                Result.s_vars = NewSvarsValues;
                Result.o_vars = NewOvarsValues;
                
                NewMainProg.ClampLists();
                // The constructor leaves MainCalcProc null, so without this call StartCalc would
                // fill the arrays but run nothing.
                Result.ResetCalc();
            }
            return Result;
        }
        
        ///Внутренняя функция оптимизации (как бы второй проход)
        public OptExprWrapper FinalOptimize(HashSet<string> gnvn, HashSet<string> gsvn, HashSet<string> govn)
        {
            
            // Follows the same pipeline as Optimize, with two differences. The deduction is seeded
            // only with the caller's global sets instead of this expression's own typing, and
            // globally typed names lose their checks afterwards.
            var Filter = new VarNameFilter(gsvn, gnvn);
            
            
            var NewMainProg = GetMain().UnFixVarExprs(n_vars_names, s_vars_names, o_vars_names);
            // The same conflict checks as Optimize run before any new state is built.
            if (n_vars_names.Any(Filter.IsStrVar))
            {
                throw new ConflictingExprTypesException(typeof(string), typeof(double));
            }
            if (s_vars_names.Any(Filter.IsNumVar))
            {
                throw new ConflictingExprTypesException(typeof(double), typeof(string));
            }
            
            var NewNumChecks = NumChecks.ToDictionary(a=>a.Key, a=>(ExprContextArea)null);
            var NewStrChecks = StrChecks.ToDictionary(a=>a.Key, a=>(ExprContextArea)null);
            
            var NewNvars = new HashSet<string>();
            HashSet<string> NewSvars = new HashSet<string>();
            HashSet<string> NewOvars = new HashSet<string>();
            
            // Both the starting sets and the known types come from gnvn, gsvn and govn. The
            // expression's own name lists are used only for the unfix above.
            NewMainProg.DeduseVarsTypes(Filter.gnvn, Filter.gsvn, govn, Filter.gnvn, Filter.gsvn, govn, NewNvars, NewSvars, NewOvars, true, true, NewNumChecks, NewStrChecks);
            
            var nvn = "";
            // Every name with a global numeric type is removed from the numeric checks, and the
            // next loop does the same for global string names, so StartCalc stops rejecting them.
            // Example: numeric checks {x, y} with global numeric {x} leave {y}.
            foreach (var NvnItem in Filter.gnvn)
            {
                nvn = NvnItem;
                NewNumChecks.Remove(nvn);
            }
            var svn = "";
            foreach (var SvnItem in Filter.gsvn)
            {
                svn = SvnItem;
                NewStrChecks.Remove(svn);
            }
            
            var NewNvarsValues = PABCSystem.PABCSystem.ArrFill(NewNvars.Count, 0.0);
            var NewSvarsValues = PABCSystem.PABCSystem.ArrFill(NewSvars.Count, "");
            var NewOvarsValues = PABCSystem.PABCSystem.ArrFill(NewOvars.Count, (object)null);
            
            var a = NewNvars.ToArray();
            var b = NewSvars.ToArray();
            var c = NewOvars.ToArray();
            
            
            // FinalFixVarExprs takes the place of the FixVarExprs used by Optimize and ReplaceVar,
            // with arrays and names passed in the same order.
            NewMainProg = NewMainProg.FinalFixVarExprs(NewNvarsValues, NewSvarsValues, NewOvarsValues, a, b, c);
            NewMainProg = NewMainProg.Optimize();
            
            OptExprWrapper Result;
            
            // The same reuse rule as Optimize applies: an unchanged tree returns this wrapper.
            if (NewMainProg.IsSame(GetMain()))
            {
                Result = this;
            }
            else
            {
                if (NewMainProg as OptNExprBase != null)
                {
                    Result = new OptNExprWrapper(NewMainProg as OptNExprBase);
                }
                else if (NewMainProg as OptSExprBase != null)
                {
                    Result = new OptSExprWrapper(NewMainProg as OptSExprBase);
                }
                else
                {
                    Result = new OptOExprWrapper(NewMainProg as OptOExprBase);
                }
                
                Result.NumChecks = NewNumChecks;
                Result.StrChecks = NewStrChecks;
                
                Result.n_vars_names = a;
                Result.s_vars_names = b;
                Result.o_vars_names = c;
                
                Result.n_vars = NewNvarsValues;
                Result.s_vars = NewSvarsValues;
                Result.o_vars = NewOvarsValues;
                
                NewMainProg.ClampLists();
                Result.ResetCalc();
            }
            return Result;
        }
        
        /// Сохранить всё в поток
        public void Save(System.IO.BinaryWriter bw)
        {
            
            
            // Stream layout: numeric check count and keys, string check count and keys, then for
            // each of the double, string and object name lists its length and its names, and
            // finally the tree.
            bw.Write(NumChecks.Count);
            var i = "";
            foreach (var Key in NumChecks.Keys)
            {
                i = Key;
                bw.Write(i);
            }
            bw.Write(StrChecks.Count);
            var h = "";
            foreach (var Key in StrChecks.Keys)
            {
                h = Key;
                bw.Write(h);
            }
            
            // Names are written in array order because that order is the index binding each name
            // to its value slot.
            bw.Write(n_vars_names.Length);
            var e = "";
            var NvarsNames = n_vars_names;
            for (int ind = 0; ind < NvarsNames.Length; ++ind)
            {
                e = NvarsNames[ind];
                bw.Write(e);
            }
            
            bw.Write(s_vars_names.Length);
            var d = "";
            var SvarsNames = s_vars_names;
            for (int ind = 0; ind < SvarsNames.Length; ++ind)
            {
                d = SvarsNames[ind];
                bw.Write(d);
            }
            
            bw.Write(o_vars_names.Length);
            var c = "";
            var OvarsNames = o_vars_names;
            for (int ind = 0; ind < OvarsNames.Length; ++ind)
            {
                c = OvarsNames[ind];
                bw.Write(c);
            }
            
            
            // The tree goes last, and Load reads it only after building the value arrays it passes
            // in.
            GetMain().Save(bw);
        }
        
        /// Загрузить всё из потока
        public static OptExprWrapper Load(System.IO.BinaryReader br)
        {
            OptExprWrapper Result;
            
            var NewNumChecks = new Dictionary<string, ExprContextArea>();
            // Each key is stored with a null value, and a repeated key in the stream collapses
            // into one entry.
            var NumChecksCount = br.ReadInt32();
            for (int ind = 1; ind <= NumChecksCount; ++ind)
            {
                NewNumChecks[br.ReadString()] = null;
            }
            
            var NewStrChecks = new Dictionary<string, ExprContextArea>();
            var StrChecksCount = br.ReadInt32();
            for (int ind = 1; ind <= StrChecksCount; ++ind)
            {
                NewStrChecks[br.ReadString()] = null;
            }
            
            // The array has the length read from the stream, is prefilled with empty strings and
            // is then overwritten name by name; a length of zero gives an empty array.
            var NewNvarsNames = Enumerable.Repeat("", br.ReadInt32()).ToArray();
            var NvarsCount = NewNvarsNames.Length;
            for (var ind = 0; ind < NvarsCount; ++ind)
            {
                NewNvarsNames[ind] = br.ReadString();
            }
            var NewSvarsNames = Enumerable.Repeat("", br.ReadInt32()).ToArray();
            var SvarsCount = NewSvarsNames.Length;
            for (var ind = 0; ind < SvarsCount; ++ind)
            {
                NewSvarsNames[ind] = br.ReadString();
            }
            var NewOvarsNames = Enumerable.Repeat("", br.ReadInt32()).ToArray();
            var OvarsCount = NewOvarsNames.Length;
            for (var ind = 0; ind < OvarsCount; ++ind)
            {
                NewOvarsNames[ind] = br.ReadString();
            }
            
            // Value arrays are sized to the name lists and passed to OptExprBase.Load. The same
            // array instances are stored on the wrapper below, so the wrapper and the loaded tree
            // share them.
            var NewNvarsValues = PABCSystem.PABCSystem.ArrFill(NewNvarsNames.Length, 0.0);
            var NewSvarsValues = PABCSystem.PABCSystem.ArrFill(NewSvarsNames.Length, "");
            var NewOvarsValues = PABCSystem.PABCSystem.ArrFill(NewOvarsNames.Length, (object)null);
            
            var LoadedOptExprBase = OptExprBase.Load(br, NewNvarsValues, NewSvarsValues, NewOvarsValues);
            
            // The wrapper kind is chosen by the loaded tree's runtime type, in the same order as
            // in Optimize.
            if (LoadedOptExprBase as OptNExprBase != null)
            {
                Result = new OptNExprWrapper(LoadedOptExprBase as OptNExprBase);
            }
            else if (LoadedOptExprBase as OptSExprBase != null)
            {
                Result = new OptSExprWrapper(LoadedOptExprBase as OptSExprBase);
            }
            else
            {
                Result = new OptOExprWrapper(LoadedOptExprBase as OptOExprBase);
            }
            Result.NumChecks = NewNumChecks;
            Result.StrChecks = NewStrChecks;
            
            Result.n_vars_names = NewNvarsNames;
            Result.s_vars_names = NewSvarsNames;
            Result.o_vars_names = NewOvarsNames;
            Result.n_vars = NewNvarsValues;
            Result.s_vars = NewSvarsValues;
            Result.o_vars = NewOvarsValues;
            // This call is required because the constructor leaves MainCalcProc null.
            Result.ResetCalc();
            
            return Result;
        }
        
        ///Внутренняя функция, добавляет переменные
        protected internal void StartCalc(Dictionary<string, double> n_vars, Dictionary<string, string> s_vars)
        {
            // A name with a numeric check may not be supplied as a string, and a name with a
            // string check may not be supplied as a number. Both checks run before any value slot
            // is touched.
            var e = "";
            foreach (var Key in NumChecks.Keys)
            {
                e = Key;
                if (s_vars.ContainsKey(e))
                {
                    throw new ValueCannotBeStr();
                }
            }
            var h = "";
            foreach (var Key in StrChecks.Keys)
            {
                h = Key;
                if (n_vars.ContainsKey(h))
                {
                    throw new ValueCannotBeNum();
                }
            }
            
            var nvn = "";
            // Each numeric slot takes the caller's value, or 0.0 when the name is absent, so no
            // value from an earlier call survives. Example: names [x, y] with input {x: 2} give
            // n_vars [2, 0].
            var c = n_vars_names.Length - 1;
            for (int nvn_ind = 0; nvn_ind <= c; ++nvn_ind)
            {
                nvn = n_vars_names[nvn_ind];
                if (n_vars.ContainsKey(nvn))
                {
                    this.n_vars[nvn_ind] = n_vars[nvn];
                }
                else
                {
                    this.n_vars[nvn_ind] = 0.0;
                }
            }
            var svn = "";
            // String slots follow the same rule, with an empty string for a missing name.
            var f = s_vars_names.Length - 1;
            for (int svn_ind = 0; svn_ind <= f; ++svn_ind)
            {
                svn = s_vars_names[svn_ind];
                if (s_vars.ContainsKey(svn))
                {
                    this.s_vars[svn_ind] = s_vars[svn];
                }
                else
                {
                    this.s_vars[svn_ind] = "";
                }
            }
            string ovn;
            // Object slots look in the numeric dictionary first, then in the string one. A name
            // given in both gets the boxed double, and a name in neither gets null.
            for (int ovn_ind = 0; ovn_ind <= (o_vars_names.Length - 1); ++ovn_ind)
            {
                ovn = o_vars_names[ovn_ind];
                if (n_vars.ContainsKey(ovn))
                {
                    o_vars[ovn_ind] = n_vars[ovn];
                }
                else if (s_vars.ContainsKey(ovn))
                {
                    o_vars[ovn_ind] = s_vars[ovn];
                }
                else
                {
                    o_vars[ovn_ind] = null;
                }
            }
            // The combined delegate runs only after every slot is filled; the subclasses read the
            // result from Main after this returns.
            if (MainCalcProc != null) MainCalcProc();
        }
        
        ///Создаёт враппер из выражения e. conv позволит вам перезаписать оптимизированные выражения
        public static OptExprWrapper FromExpr(Expr e, Func<OptExprBase, OptExprBase> conv)
        {
            // Construction is handed to a new OptConverter, which receives conv unchanged.
            return new OptConverter().GetOptExprWrapper(e, conv);
        }
        
        ///Выводит выражение в строку
        public override string ToString()
        {
            // The tree is printed with the current name lists, so each index shows the name bound
            // to it.
            return GetMain().ToString(n_vars_names, s_vars_names, o_vars_names);
        }
        
        ///Заменяет все ссылки на переменную vn на выражение oe. envn esvn и eovn хранят информацию о том, какие переменные в oe имеют тип double, string или object соответственно
        public void ReplaceVar(string vn, OptExprBase oe, string[] envn, string[] esvn, string[] eovn)
        {
            // Unlike Optimize, this method changes this wrapper in place instead of returning a
            // new one.
            var NewMainProg = GetMain().UnFixVarExprs(n_vars_names, s_vars_names, o_vars_names);
            // oe is unfixed with its own lists envn, esvn and eovn before it is substituted for vn
            // in this tree.
            NewMainProg = NewMainProg.ReplaceVar(vn, oe.UnFixVarExprs(envn, esvn, eovn) as OptExprBase);
            
            var NewNvars = new HashSet<string>();
            HashSet<string> NewSvars = new HashSet<string>();
            HashSet<string> NewOvars = new HashSet<string>();
            
            var Nvars = n_vars_names.ToHashSet();
            var Svars = s_vars_names.ToHashSet();
            var Ovars = o_vars_names.ToHashSet();
            
            var nvn = "";
            // The inserted expression's numeric and string names merge into this typing under the
            // same conflict rules as Optimize. Its object names are added only when neither merged
            // set already types them.
            foreach (var NvnItem in envn)
            {
                nvn = NvnItem;
                if (Svars.Contains(nvn))
                {
                    throw new ConflictingExprTypesException(null, null);
                }
                Ovars.Remove(nvn);
                Nvars.Add(nvn);
            }
            var svn = "";
            foreach (var SvnItem in esvn)
            {
                svn = SvnItem;
                if (Nvars.Contains(svn))
                {
                    throw new ConflictingExprTypesException(null, null);
                }
                Ovars.Remove(svn);
                Svars.Add(svn);
            }
            var ovn = "";
            foreach (var OvnItem in eovn)
            {
                ovn = OvnItem;
                if (!(Nvars.Contains(ovn) || Svars.Contains(ovn)))
                {
                    Ovars.Add(ovn);
                }
            }
            
            // Deduction gets empty global sets and this wrapper's own NumChecks and StrChecks
            // dictionaries, not fresh copies.
            NewMainProg.DeduseVarsTypes(Nvars, Svars, Ovars, new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), NewNvars, NewSvars, NewOvars, true, true, NumChecks, StrChecks);
            
            var NewNvarsValues = PABCSystem.PABCSystem.ArrFill(NewNvars.Count, 0.0);
            var NewSvarsValues = PABCSystem.PABCSystem.ArrFill(NewSvars.Count, "");
            var NewOvarsValues = PABCSystem.PABCSystem.ArrFill(NewOvars.Count, (object)null);
            
            var a1 = NewNvars.ToArray();
            var b = NewSvars.ToArray();
            var c = NewOvars.ToArray();
            
            NewMainProg = NewMainProg.FixVarExprs(NewNvarsValues, NewSvarsValues, NewOvarsValues, a1, b, c);
            NewMainProg = NewMainProg.Optimize();
            
            // Main and all name and value arrays are replaced together. SetMain in the numeric and
            // string subclasses casts, so the new tree must keep the wrapper's kind.
            SetMain(NewMainProg as OptExprBase);
            
            this.n_vars_names = a1;
            this.s_vars_names = b;
            this.o_vars_names = c;
            this.n_vars = NewNvarsValues;
            this.s_vars = NewSvarsValues;
            this.o_vars = NewOvarsValues;
            
            // ClampLists and ResetCalc run last, so MainCalcProc is rebuilt from the replaced
            // tree.
            NewMainProg.ClampLists();
            ResetCalc();
        }
        
        ///Заменяет все ссылки на переменную vn на выражение oe (перед вызовом должна идти переменная vn)
        public void ReplaceVar(string vn, OptExprWrapper oe)
        {
            // oe's own name lists describe the types of the variables inside its tree.
            ReplaceVar(vn, oe.GetMain(), oe.n_vars_names, oe.s_vars_names, oe.o_vars_names);
        }
        
        
        
        /// <summary>
        /// Returns the same text as ToString, exposed as a property.
        /// </summary>
        public string DebugStr {
            get
            {
                return ToString();
            }
        }
        
        static OptExprWrapper() { }
    }
    
    ///Более быстрый тип врапера, вызывается строгим методом CalcN
    public sealed class OptNExprWrapper : OptExprWrapper
    {
        
        /// <summary>
        /// Typed as the numeric tree, so CalcN reads res as a double without a cast.
        /// </summary>
        public OptNExprBase Main;
        
        public void InitNumWrapper()
        {}
        
        /// <summary>
        /// The base constructor runs first and creates the empty check dictionaries. MainCalcProc
        /// stays null until ResetCalc is called, as Optimize and Load do.
        /// </summary>
        public OptNExprWrapper(OptNExprBase Main) : base()
        {
            InitNumWrapper();
            this.Main = Main;
        }
        
        ///Вызвать эту функцию, автоматически передав ей все среды
        public double CalcN(Dictionary<string, double> n_vars, Dictionary<string, string> s_vars)
        {
            // StartCalc fills the value arrays and runs the combined delegate, and res is read
            // only after that.
            StartCalc(n_vars, s_vars);
            return Main.res;
        }
        
        ///Основное оптимизированное выражение
        public override OptExprBase GetMain()
        {
            return Main;
        }
        
        ///Перезаписать ОВ
        public override void SetMain(OptExprBase Main)
        {
            // The cast throws if the tree passed in is not numeric.
            this.Main = (OptNExprBase)Main;
        }
        
        ///Вызвать эту функцию, автоматически передав ей все среды
        public override object Calc(Dictionary<string, double> n_vars, Dictionary<string, string> s_vars)
        {
            // Boxes the double result for callers that hold the base type.
            return CalcN(n_vars, s_vars);
        }
        
        ///Внутренняя заготовка конструктора
        protected internal OptNExprWrapper() => InitNumWrapper();
        static OptNExprWrapper() { }
    }
    
    ///Более быстрый тип врапера, вызывается строгим методом CalcS
    public sealed class OptSExprWrapper : OptExprWrapper
    {
        
        /// <summary>
        /// Typed as the string tree, so CalcS returns res directly.
        /// </summary>
        public OptSExprBase Main;
        
        public void InitStrWrapper()
        {}
        
        public OptSExprWrapper(OptSExprBase Main) : base()
        {
            InitStrWrapper();
            this.Main = Main;
        }
        
        ///Вызвать эту функцию, автоматически передав ей все среды
        public string CalcS(Dictionary<string, double> n_vars, Dictionary<string, string> s_vars)
        {
            // res is read only after StartCalc has filled the arrays and run the delegate chain.
            StartCalc(n_vars, s_vars);
            return Main.res;
        }
        
        ///Основное оптимизированное выражение
        public override OptExprBase GetMain()
        {
            return Main;
        }
        
        ///Перезаписать ОВ
        public override void SetMain(OptExprBase Main)
        {
            // The cast throws if the tree passed in is not a string tree.
            this.Main = (OptSExprBase)Main;
        }
        
        ///Вызвать эту функцию, автоматически передав ей все среды
        public override object Calc(Dictionary<string, double> n_vars, Dictionary<string, string> s_vars)
        {
            return CalcS(n_vars, s_vars);
        }
        
        ///Внутренняя заготовка конструктора
        protected internal OptSExprWrapper() => InitStrWrapper();
        static OptSExprWrapper() { }
    }
    
    ///Более медленный тип врапера, вызывается нестрогим методом Calc, результат нужно приводить к типу
    public sealed class OptOExprWrapper : OptExprWrapper
    {
        
        /// <summary>
        /// Held as the base type. The constructor takes an OptOExprBase, while SetMain accepts any
        /// tree.
        /// </summary>
        public OptExprBase Main;
        
        public void InitObjWrapper()
        {}
        
        public OptOExprWrapper(OptOExprBase Main) : base()
        {
            InitObjWrapper();
            this.Main = Main;
        }
        
        ///Основное оптимизированное выражение
        public override OptExprBase GetMain()
        {
            return Main;
        }
        
        ///Перезаписать ОВ
        public override void SetMain(OptExprBase Main)
        {
            this.Main = Main;
        }
        
        ///Вызвать это выражение, передав все его переменные
        public override object Calc(Dictionary<string, double> n_vars, Dictionary<string, string> s_vars)
        {
            // The result comes from GetRes after StartCalc has run, and is returned as object for
            // the caller to cast.
            StartCalc(n_vars, s_vars);
            return Main.GetRes();
        }
        
        ///Внутренняя заготовка конструктора
        protected internal OptOExprWrapper() => InitObjWrapper();
        static OptOExprWrapper() { }
    }
}
