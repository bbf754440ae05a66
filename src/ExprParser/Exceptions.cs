/*
 * Exceptions that the expression parser and evaluator throw for clashing types, unparsable text
 * and strings that are subtracted; each one only builds its message.
 */
using System;

namespace ExprParser
{
	public class ConflictingExprTypesException : Exception
	{
		/// <summary>
		/// With t1 null the message names no types; otherwise t2 must not be null either, because
		/// its Name is read.
		/// </summary>
		public ConflictingExprTypesException(Type t1, Type t2)
			: base("Conflicting expression types" + (t1 == null ? "" : " (" + t1.Name + " and " + t2.Name + ")"))
		{
		}
	}

	public class ValueCannotBeStr : Exception
	{
		public ValueCannotBeStr() : base("A string can't stand where a number must be")
		{
		}
	}

	public class ValueCannotBeNum : Exception
	{
		public ValueCannotBeNum() : base("A number can't stand where a string must be")
		{
		}
	}

	public class ExprParseException : Exception
	{
		public ExprParseException(string part, string text) : base("Can't parse \"" + part + "\" in \"" + text + "\"")
		{
		}
	}

	public class StrSubtractionException : Exception
	{
		public StrSubtractionException() : base("A string can't be subtracted")
		{
		}
	}
}
