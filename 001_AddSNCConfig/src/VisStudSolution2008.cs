namespace AddSNCConfig
{
	/// <summary>
	/// 2008 solution handling, same as for 2005.
	/// </summary>
	public class VisStudSolution2008 : VisStudSolution2005
	{
		/// <summary>
		/// Has the same behaviour as VisStudSolution2005, because 2008 .sln files use the same
		/// sections.
		/// </summary>
		public VisStudSolution2008(string solutionFile, VisStudSolution.OnProgress onProgress) : base(solutionFile, onProgress)
		{
		}

		/// <summary>
		/// Constructor - just calls the base
		/// </summary>
		/// <param name="solutionFile"></param>
		public VisStudSolution2008(string solutionFile, bool saveChanges, VisStudSolution.OnProgress onProgress) : base(solutionFile, saveChanges, onProgress)
		{
		}
	}
}
