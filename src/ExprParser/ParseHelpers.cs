/*
 * Small holders used by Expr.FromString and SmartSplit. CoordRecorder marks the 1-based, inclusive
 * span of each top-level part and the operator before it, sharing a counter object with the scan
 * loop. SimpleExprSource turns each span into an operator and a parsed part, and PairCharMatcher
 * compares a separator against the text at an offset.
 */
using System;
using System.Collections.Generic;

using ExprParser;

namespace ExprParser_implementation______
{
    public class StringPair
    {
        /// <summary>
        /// self is the text searched and str is the separator matched in it.
        /// </summary>
        public string self;
        public string str;
        
        public void EnsureNonNullFields()
        {
            if (string.IsNullOrEmpty(self))
            {
                self = "";
            }
            if (string.IsNullOrEmpty(str))
            {
                str = "";
            }
        }
        
        
        public StringPair(string _self, string _str) {EnsureNonNullFields();
            self = _self;
            str = _str;
        }
        
        protected internal StringPair() => EnsureNonNullFields();
        static StringPair() { }
    }
    
    public class PairCharMatcher
    {
        public StringPair Strings;
        public int Offset;
        
        public void InitDefaults()
        {}
        
        
        public PairCharMatcher() {InitDefaults();}
        
        public bool MatchesAt(int a)
        {
            // Compares separator character a (1-based) with the text's character at 1-based
            // position Offset + a - 1; for example, Offset 3 and a 1 read self[2].
            return Strings.self[Offset + a - 1 - 1] == Strings.str[a - 1];
        }
        static PairCharMatcher() { }
    }
    public struct ExprCoord
    {
        /// <summary>
        /// The operator before this part; it is none for the first part unless the text opens with
        /// a sign.
        /// </summary>
        public ArithOp Operation;
        /// <summary>
        /// StartIndex and EndIndex are 1-based and inclusive, so an empty part has EndIndex one
        /// below StartIndex.
        /// </summary>
        public int StartIndex;
        public int EndIndex;
        
        public void Reset()
        {
            
        }
        
        public static bool operator ==(ExprCoord a, ExprCoord b)
        {
            if (!(a.Operation == b.Operation))
            {
                return false;
            }
            if (!(a.StartIndex == b.StartIndex))
            {
                return false;
            }
            if (!(a.EndIndex == b.EndIndex))
            {
                return false;
            }
            return true;
        }
        
        public static bool operator !=(ExprCoord a, ExprCoord b)
        {
            if (!(a.Operation == b.Operation))
            {
                return true;
            }
            if (!(a.StartIndex == b.StartIndex))
            {
                return true;
            }
            if (!(a.EndIndex == b.EndIndex))
            {
                return true;
            }
            return false;
        }
        static ExprCoord() { }
    }
    
    public class SimpleExprSource
    {
        public string text;
        
        public void EnsureText()
        {
            if (string.IsNullOrEmpty(text))
            {
                text = "";
            }
        }
        
        
        public SimpleExprSource(string _text) {EnsureText();
            text = _text;
        }
        
        public Tuple<ArithOp, Expr> CreateOpExpr(ExprCoord Coord)
        {
            // Used as a Select delegate over the recorded spans; text must be the string the spans
            // were measured on.
            return Tuple.Create<ArithOp, Expr>(Coord.Operation, ExprParser_implementation______.GetSimpleExpr(text, Coord));
        }
        
        protected internal SimpleExprSource() => EnsureText();
        static SimpleExprSource() { }
    }
    
    public class IndexHolder
    {
        /// <summary>
        /// A reference type, so the recorder and its caller share one position.
        /// </summary>
        public int Value;
        
        public void InitValue()
        {}
        
        public IndexHolder(int _i1) {InitValue();
            Value = _i1;
        }
        
        protected internal IndexHolder() => InitValue();
        static IndexHolder() { }
    }
    
    public class CoordRecorder
    {
        public IndexHolder Counter;
        public List<ExprCoord> Coords;
        public ExprCoord curr;
        
        public void ResetCurrent() => curr.Reset();
        
        public CoordRecorder() {ResetCurrent();}
        
        public void CommitCurrent(ArithOp a)
        {
            // Counter points at the operator, so the part ends just before it. Example "a*b": the
            // operator at 2 gives span 1..1, and the next part starts at 3 with mlt.
            curr.EndIndex = Counter.Value - 1;
            // curr is a struct, so the list keeps a copy that later edits to curr leave untouched.
            Coords.Add(curr);
            Counter.Value = Counter.Value + 1;
            curr.StartIndex = Counter.Value;
            curr.Operation = a;
        }
        static CoordRecorder() { }
    }
}
