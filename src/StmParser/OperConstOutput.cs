/*
 * Output statement whose text is fixed when the script is built. OperOutput.Simplify produces it
 * once its value turns static, and running it sends Text to the script's output callback.
 */
using ExprParser;
using System;
using System.Collections.Generic;
using System.IO;

namespace StmParser
{
	public sealed class OperConstOutput : OperStmBase
	{
		public string Text;
		public void InitConstOutput(){
			if(string.IsNullOrEmpty(Text))Text="";
		}
		/// <summary>
		/// When the script has no output callback, this statement does nothing.
		/// </summary>
		internal void Calc(ExecutingContext ec)
		{
			var otpc = ec.scr.otp;
			if (otpc != null) otpc(Text);
		}
		public OperConstOutput(string otp, StmBlock bl)
		{
			InitConstOutput();
			this.Text = otp;
			this.bl = bl;
			this.scr = bl.scr;
		}
		public override void Save(BinaryWriter bw)
		{
			base.Save(bw);
			// Tag bytes written after the base data. Load reads only the string, so the reader
			// must already be past the base data and both tag bytes.
			bw.Write((byte)6);
			bw.Write((byte)131);
			bw.Write(Text);
		}

		

		public static OperStmBase Load(BinaryReader br)
		{
			var res = new OperConstOutput();
			res.Text = br.ReadString();
			return res;
		}

		public override IEnumerable<Action<ExecutingContext>> GetCalc()
		{
			return new Action<ExecutingContext>[]
			{
				this.Calc
			};
		}
		public override String ToString()
		{
			return String.Format("Output \"{0}\" //Const", Text);
		}
		protected internal OperConstOutput()=>InitConstOutput();
		static OperConstOutput(){
		}
	}
}
