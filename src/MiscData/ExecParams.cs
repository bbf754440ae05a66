namespace MiscData
{
	///Settings of a script's execution
	public struct ExecParams
	{
		/// <summary>
		/// False in default(ExecParams), the same value SetDefaults gives.
		/// </summary>
		public bool SupprIO;

		///Sets every field to its default
		public void SetDefaults()
		{
			SupprIO = false;
		}
	}
}
