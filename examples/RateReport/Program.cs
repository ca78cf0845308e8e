using System;
using System.IO;
using System.Xml.Serialization;
using Brironix.ERPAnalyser.Core;
using Brironix.ERPAnalyser.Post;
using Brironix.ERPAnalyser.Schema;

namespace Brironix.ERPAnalyser.Examples
{
    /// <summary>
    /// Does the analyser's part: loads the report named by the one argument, runs the Complexity
    /// Rater over it and writes the rated report as XML to standard output
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var serializer = new XmlSerializer(typeof(ReportAnalysis));
            ReportAnalysis report;
            using (var reader = File.OpenText(args[0]))
            {
                report = (ReportAnalysis)serializer.Deserialize(reader);
            }

            PostProcessorBase postProcessor = new ComplexityRater();
            Console.Error.WriteLine(postProcessor.Name);
            postProcessor.Run(report);
            serializer.Serialize(Console.Out, report);
            Console.WriteLine();
        }
    }
}
