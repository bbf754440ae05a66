/*
 * Exception types for script errors, each passing a fixed or formatted message to Exception and
 * adding no members of its own. The Script, expression and count arguments only feed the message
 * text, where they are used at all.
 */
using ExprParser;
using System;

namespace StmParser
{
	public class InsufficientStmParamCount : Exception
	{
		/// <summary>
		/// The message subtracts one from count, so count includes par[0], the name shown in
		/// quotes. With count 3 and par[0] "Sleep", it reads "Sleep" takes at least 2 parameter(s).
		/// </summary>
		public InsufficientStmParamCount(Script scr, int count, string[] par)
			: base(String.Format("\"{0}\" takes at least {1} parameter(s)", par[0], count - 1))
		{
		}
	}

	public class InvalidSleepLengthException : Exception
	{
		public InvalidSleepLengthException(Script scr, int l) : base(String.Format("Invalid sleep length: {0}", l))
		{
		}
	}

	public class ConstExprExpectedException : Exception
	{
		public ConstExprExpectedException(string text, OptExprBase e) : base(String.Format("\"{0}\" is not a constant expression", text))
		{
		}
	}

	public class InvalidVarTypeException : Exception
	{
		public InvalidVarTypeException(Script scr, string t) : base(String.Format("Invalid variable type \"{0}\": num or str expected", t))
		{
		}
	}

	public class InvalidUseOfConstDefException : Exception
	{
		public InvalidUseOfConstDefException(Script scr) : base("Invalid const definition: const=EXPR expected")
		{
		}
	}

	public class VarDefOtherTException : Exception
	{
		public VarDefOtherTException(Script scr) : base("The value is of another type than the variable")
		{
		}
	}

	public class InvalidVarAccessTypeException : Exception
	{
		public InvalidVarAccessTypeException(Script scr, string a) : base(String.Format("Invalid variable access \"{0}\": readonly or const expected", a))
		{
		}
	}

	public class ConstOverrideException : Exception
	{
		public ConstOverrideException(string vname) : base(String.Format("The const \"{0}\" can't be set", vname))
		{
		}
	}

	public class ReadonlyOverrideException : Exception
	{
		/// <summary>
		/// fname goes into the message as the only place where the variable may be set.
		/// </summary>
		public ReadonlyOverrideException(string vname, string fname)
			: base(String.Format("The readonly variable \"{0}\" can only be set in {1}", vname, fname))
		{
		}
	}

	public class UnknownStmException : Exception
	{
		public UnknownStmException(string name) : base(String.Format("Unknown operator or directive \"{0}\"", name))
		{
		}
	}
}
