/*
 * Tests ComplexityRater by building one in-memory ReportAnalysis per case, running a fresh rater
 * over it and reading back Complexity and ComplexityScore on the item. Helpers write any needed
 * source or controls text to files in a temporary folder that belongs to the test-class instance.
 * Dispose removes that folder afterwards.
 */
using System;
using System.IO;
using System.Linq;
using Brironix.ERPAnalyser.Core;
using Brironix.ERPAnalyser.Post;
using Brironix.ERPAnalyser.Schema;
using Xunit;

namespace Brironix.ERPAnalyser.Tests
{
    public class ComplexityRaterTests : IDisposable
    {
        /// <summary>
        /// A single ControlType element. The helpers wrap it in Customization/Controls XML, and two
        /// copies of it are expected to make a customization Extreme.
        /// </summary>
        private const string Grid = "<ControlType>Brironix.Mfg.UI.FrameWork.EpiUltraGrid</ControlType>";

        /// <summary>
        /// The initializer runs once per instance, and xUnit creates one instance per test, so
        /// every test writes into its own folder.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;


        public void Dispose()
        {
            // Recursive delete, because the folder still holds the files that FileWith wrote.
            Directory.Delete(folder, true);
        }


        /// <summary>
        /// A file in the test's folder holding the text; with no text, a path where no file is
        /// </summary>
        private SourceFile FileWith(string text)
        {
            // A Guid name keeps several files of one item, such as a directive's sources, from
            // overwriting each other.
            var path = Path.Combine(folder, Guid.NewGuid() + ".txt");
            // A null text leaves a path with no file behind it, which is how
            // MissingBPMSourceFilesAreSkipped gets an absent file.
            if (text != null) File.WriteAllText(path, text);
            return new SourceFile { LocalFilePath = path };
        }


        private UICustomization RatedCustomization(int lines, int controls, string controlsXml = null, string source = null)
        {
            // With no controlsXml or no source, the matching SourceFile points at a path where no
            // file exists.
            var customization = new UICustomization
            {
                LinesOfCode = lines,
                NewControls = controls,
                XmlFile = FileWith(controlsXml == null ? null : "<Customization><Controls>" + controlsXml + "</Controls></Customization>"),
                CustomizationSourceCode = FileWith(source)
            };
            new ComplexityRater().Run(new ReportAnalysis { Custom = { UICustomizations = { customization } } });
            return customization;
        }


        private BPMDirective RatedDirective(int lines, params string[] sources)
        {
            var directive = new BPMDirective { LinesOfCode = lines, BusinessObject = "Customer" };
            foreach (var source in sources) directive.SourceFiles.Add(FileWith(source));
            // BusinessObject is Customer, and the expected scores depend on it: a RUN of
            // bo/SalesOrder/calc.p scores 2, while bo/Customer/calc.p scores 1.
            new ComplexityRater().Run(new ReportAnalysis { Custom = { DataDirectives = { directive } } });
            return directive;
        }


        private static BAQ RatedBaq(int tables, int calculatedFields)
        {
            var baq = new BAQ { Tables = tables, CalculatedFields = calculatedFields };
            // Static, and it writes no files, since a BAQ is rated only from its Tables and
            // CalculatedFields counts.
            new ComplexityRater().Run(new ReportAnalysis { Custom = { NonUpdatableBAQs = { baq } } });
            return baq;
        }


        [Fact]
        public void RatesAUICustomizationFromItsLinesAndFiles()
        {
            var customization = RatedCustomization(30, 20, Grid, "var x = 1;");

            Assert.Equal(ComplexityType.Major, customization.Complexity);
            // With 30 lines and 20 new controls, the expected score is 30.
            Assert.Equal(30, customization.ComplexityScore);
        }


        [Fact]
        public void RatesABPMDirectiveFromItsLinesAndSourceFiles()
        {
            var directive = RatedDirective(30, "assign x = 1.");

            Assert.Equal(ComplexityType.Major, directive.Complexity);
            Assert.Equal(30, directive.ComplexityScore);
        }


        [Fact]
        public void RatesABAQWithoutAScore()
        {
            var baq = RatedBaq(5, 0);

            Assert.Equal(ComplexityType.Major, baq.Complexity);
            // A BAQ gets a type but no computed score, so -1 is expected.
            Assert.Equal(-1, baq.ComplexityScore);
        }


        [Fact]
        public void RunRatesEveryListOfTheReportUnderTheRatersName()
        {
            // Each item sits at a value that other cases expect to be Extreme on its own: 100
            // lines, 60 lines or 7 tables.
            var custom = new CustomAnalysis
            {
                UICustomizations = { new UICustomization { LinesOfCode = 100 } },
                MethodDirectives = { new BPMDirective { LinesOfCode = 60 } },
                DataDirectives = { new BPMDirective { LinesOfCode = 60 } },
                BAQMethodDirectives = { new BPMDirective { LinesOfCode = 60 } },
                UpdatableBAQs = { new BAQ { Tables = 7 } },
                NonUpdatableBAQs = { new BAQ { Tables = 7 } }
            };
            PostProcessorBase postProcessor = new ComplexityRater();

            postProcessor.Run(new ReportAnalysis { Custom = custom });

            // The name is read through the base-class reference.
            Assert.Equal("Complexity Rater", postProcessor.Name);
            Assert.All(new RatedItem[]
                       {
                           custom.UICustomizations[0], custom.MethodDirectives[0], custom.DataDirectives[0],
                           custom.BAQMethodDirectives[0], custom.UpdatableBAQs[0], custom.NonUpdatableBAQs[0]
                       },
                       item => Assert.Equal(ComplexityType.Extreme, item.Complexity));
        }


        /// <summary>
        /// With lines fixed at 30, only the new-control count varies. The expected score moves from
        /// 15 to 30, then 60 at 50 controls, then 90 at 51.
        /// </summary>
        [Theory]
        [InlineData(15, 15)]
        [InlineData(35, 30)]
        [InlineData(50, 60)]
        [InlineData(51, 90)]
        public void NewControlBandsSetTheUICustomizationFactor(int controls, int score)
        {
            Assert.Equal(score, RatedCustomization(30, controls).ComplexityScore);
        }


        /// <summary>
        /// Each case is Extreme. 499 lines score 499, 1000 lines score 2250, and 10 lines with 40
        /// controls plus a source naming SqlConnection and Progress.Open4GL score 120.
        /// </summary>
        [Theory]
        [InlineData(10, 40, "new SqlConnection(s); Progress.Open4GL.DynamicAPI.Session s;", 120)]
        [InlineData(499, 20, "", 499)]
        [InlineData(1000, 20, "", 2250)]
        public void ExtremeMultipliersStackOnTheFactor(int lines, int controls, string source, int score)
        {
            var customization = RatedCustomization(lines, controls, source: source);

            Assert.Equal(ComplexityType.Extreme, customization.Complexity);
            Assert.Equal(score, customization.ComplexityScore);
        }


        /// <summary>
        /// Lines alone give Minor at 39, Major at 40 and Extreme at 100. Two grids or an
        /// AssemblyReference control lift a one-line customization to Extreme, and a
        /// SearchFunctions call lifts it to Major.
        /// </summary>
        [Theory]
        [InlineData(39, null, null, ComplexityType.Minor)]
        [InlineData(40, null, null, ComplexityType.Major)]
        [InlineData(100, null, null, ComplexityType.Extreme)]
        [InlineData(1, Grid + Grid, null, ComplexityType.Extreme)]
        [InlineData(1, "<ControlType>AssemblyReference</ControlType>", null, ComplexityType.Extreme)]
        [InlineData(1, null, "SearchFunctions.ListLookup();", ComplexityType.Major)]
        public void UICustomizationTypeFollowsLinesAndFiles(int lines, string controlsXml, string source, ComplexityType type)
        {
            Assert.Equal(type, RatedCustomization(lines, 0, controlsXml, source).Complexity);
        }


        [Theory]
        [InlineData(5, ComplexityType.Minor)]
        [InlineData(6, ComplexityType.Extreme)]
        public void MoreThanFiveNativeControlReferencesMakeAUICustomizationExtreme(int calls, ComplexityType type)
        {
            // Repeating the call n times puts the boundary between 5 calls (Minor) and 6 calls
            // (Extreme).
            var source = string.Concat(Enumerable.Repeat("csm.GetNativeControlReference(\"grid\");\n", calls));

            Assert.Equal(type, RatedCustomization(1, 0, source: source).Complexity);
        }


        /// <summary>
        /// Lines give Minor at 19, Major at 20 and Extreme at 60, with the score equal to the
        /// lines. Any of the RUN or .p sources makes a one-line directive Extreme.
        /// </summary>
        [Theory]
        [InlineData(19, "", ComplexityType.Minor, 19)]
        [InlineData(20, "", ComplexityType.Major, 20)]
        [InlineData(60, "", ComplexityType.Extreme, 60)]
        [InlineData(1, "RUN calc.", ComplexityType.Extreme, 1)]
        [InlineData(1, "define variable f as character initial \"ud/calc.p\".", ComplexityType.Extreme, 1)]
        [InlineData(1, "RUN bo/SalesOrder/calc.p PERSISTENT SET h.", ComplexityType.Extreme, 2)]
        [InlineData(1, "RUN bo/Customer/calc.p PERSISTENT SET h.", ComplexityType.Extreme, 1)]
        public void BPMDirectiveRatingFollowsLinesAndSource(int lines, string source, ComplexityType type, int score)
        {
            var directive = RatedDirective(lines, source);

            Assert.Equal(type, directive.Complexity);
            Assert.Equal(score, directive.ComplexityScore);
        }


        [Fact]
        public void MissingBPMSourceFilesAreSkipped()
        {
            // The first source path has no file, yet the RUN in the second file is still expected
            // to make the directive Extreme.
            Assert.Equal(ComplexityType.Extreme, RatedDirective(1, null, "RUN calc.").Complexity);
        }


        /// <summary>
        /// Tables 7, or 10 calculated fields with any table count, give Extreme. Counts of 6 and 9,
        /// or 0 and 5, give Major, and 4 and 4 give Minor.
        /// </summary>
        [Theory]
        [InlineData(7, 0, ComplexityType.Extreme)]
        [InlineData(0, 10, ComplexityType.Extreme)]
        [InlineData(5, 10, ComplexityType.Extreme)]
        [InlineData(6, 9, ComplexityType.Major)]
        [InlineData(0, 5, ComplexityType.Major)]
        [InlineData(4, 4, ComplexityType.Minor)]
        public void BAQThresholdsApplyFromTheHighestGradeDown(int tables, int calculatedFields, ComplexityType type)
        {
            Assert.Equal(type, RatedBaq(tables, calculatedFields).Complexity);
        }
    }
}
