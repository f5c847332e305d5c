/*
 * Picks the solution-file handler from the format line of a .sln file: version 8.00, 9.00 and
 * 10.00 headers map to the 2003, 2005 and 2008 solution classes, and any other file ends in a
 * fatal error.
 */
using System;
using System.IO;

namespace AddSNCConfig
{
	public class VisStudConverter
	{
		public static VisStudSolution LoadSolution(String solutionFile, bool saveChanges, VisStudSolution.OnProgress onProgress)
        {
            String expectedHeader1 = "Microsoft Visual Studio Solution File, Format Version 8.00";
            String expectedHeader2 = "Microsoft Visual Studio Solution File, Format Version 9.00";
            String expectedHeader3 = "Microsoft Visual Studio Solution File, Format Version 10.00";


            StreamReader r = new StreamReader(solutionFile);
            String header = r.ReadLine();

            // Lines before the header are skipped, so a leading blank line does not matter;
            // matching is exact, and the first line equal to a known header decides.
            while (header != null)
            {
                if (header == expectedHeader1)
                {
                    r.Close();
                    return new VisStudSolution2003(solutionFile, saveChanges, onProgress);
                }
                else if (header == expectedHeader2)
                {
                    r.Close();
                    return new VisStudSolution2005(solutionFile, saveChanges, onProgress);
                } 
                else if (header == expectedHeader3)
                {
                    r.Close();
                    return new VisStudSolution2008(solutionFile, saveChanges, onProgress);
                }
                else
                    header = r.ReadLine();
            }
            

            r.Close();
            Error.FatalError(Localisation.FromRes("UnsupportedSolutionFileError"));
            // Reached only if FatalError returns.
            return null;
        }
    }
}
