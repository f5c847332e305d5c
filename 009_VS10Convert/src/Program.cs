/*
 * The program entry point takes exactly one argument, the solution path, and passes it to
 * Converter.ConvertSolution. Any other number of arguments prints a usage text and exits with code
 * 1.
 */
using System;

namespace VS10Convert
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Usage();
                Environment.Exit(1);
            }

            string solutionFile = args[0];
            Converter converter = new Converter();
            converter.ConvertSolution(solutionFile);
        }

        private static void Usage()
        {
            string asir = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            string copyright = "Sony Computer Entertainment";
            object[] custom_atts = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyCopyrightAttribute), false);

            if (custom_atts.Length > 0)
                copyright = ((System.Reflection.AssemblyCopyrightAttribute)custom_atts[0]).Copyright;

            System.Console.WriteLine(asir + " " + ver + " - ProDG VSI project conversion tool for VS2010");
            System.Console.WriteLine(copyright);
            System.Console.WriteLine("");
            System.Console.WriteLine("Usage: " + asir + " \"<Path to VS2008/5 .sln Solution file>\"");
        }

    }
}
