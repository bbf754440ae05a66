// Stand-in for the PascalABC.NET runtime library, which no package registry serves:
// only the members that SAC calls, each doing the real work.
using System;
using System.IO;
using System.Threading;

namespace PABCSystem
{
	public static class PABCSystem
	{
		private static readonly Random rnd = new Random();

		public static void Sleep(int ms)
		{
			Thread.Sleep(ms);
		}
		///In [0,1), one generator shared by all threads
		public static double Random()
		{
			lock (rnd) return rnd.NextDouble();
		}
		public static string[] ReadAllLines(string fname)
		{
			return File.ReadAllLines(fname);
		}
		public static string ReadAllText(string fname)
		{
			return File.ReadAllText(fname);
		}
		public static void Writeln(string s)
		{
			Console.WriteLine(s);
		}
		public static void Halt()
		{
			Environment.Exit(0);
		}
		public static T[] ArrFill<T>(int count, T x)
		{
			var res = new T[count];
			for (int i = 0; i < count; ++i) res[i] = x;
			return res;
		}
		public static int IndexOf<T>(this T[] a, T x)
		{
			return Array.IndexOf(a, x);
		}
	}
}
