/*
 * Assigns a complexity rating to each UI customization, BPM directive and BAQ in a report
 * analysis. RunInternal passes each collection in the analysis's Custom section to the
 * RateComplexityOf overload for its element type, which builds a rating per item and stores it
 * through SetComplexity. Customizations and directives get a FactorBasedComplexityRating whose
 * score is lines of code times a multiplier; their tier comes from thresholds and from regex
 * searches over files read from disk. BAQs get a TypeOnlyComplexityRating from table and
 * calculated-field counts, with a fixed score. The extension helpers load those files and return
 * an empty document or string when a file is absent.
 */
using System;
using System.IO;
using Brironix.ERPAnalyser.Core;
using Brironix.ERPAnalyser.Schema;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace Brironix.ERPAnalyser.Post
{
    /// <summary>
    /// Assign additional complexity ratings to a ReportAnalysis
    /// </summary>
    public class ComplexityRater : PostProcessorBase
    {
        /// <summary>
        /// The name of the PostProcessor
        /// </summary>
        public override string Name
        {
            get
            {
                return "Complexity Rater";
            }
        }


        /// <summary>
        /// Runs the Post Processor
        /// </summary>
        protected override void RunInternal(Schema.ReportAnalysis reportAnalysis)
        {
            // Each call goes to the RateComplexityOf overload that matches the collection's
            // element type, so that type decides which rating rules apply.
            RateComplexityOf(reportAnalysis.Custom.UICustomizations);
            RateComplexityOf(reportAnalysis.Custom.MethodDirectives);
            RateComplexityOf(reportAnalysis.Custom.DataDirectives);
            RateComplexityOf(reportAnalysis.Custom.BAQMethodDirectives);
            RateComplexityOf(reportAnalysis.Custom.UpdatableBAQs);
            RateComplexityOf(reportAnalysis.Custom.NonUpdatableBAQs);
        }


        #region UICustomization

        private void RateComplexityOf(IEnumerable<UICustomization> customizations)
        {
            foreach (var customization in customizations)
            {
                customization.SetComplexity(ComplexityRatingFor(customization));
            }
        }


        private IComplexityRating ComplexityRatingFor(UICustomization customization)
        {
            var rating = new FactorBasedComplexityRating(customization.LinesOfCode);

            // The control-count multiplier is applied first, so the Extreme multipliers below
            // compound on it. For example, 20 new controls gives 1; with SQL use and 1000 lines
            // the factor becomes 1 × 3 × 1.5 × 1.5 = 6.75, and the score is 6750.
            SetInitialFactorBasedOnCustomControlsOf(customization, rating);

            // Any single condition makes the customization Extreme. The || short-circuits, so the
            // later file reads are skipped once one check is true.
            if (customization.LinesOfCode >= 100 ||
                CustomEpiUltraGridsIn(customization) > 1 ||
                AddsAssemblyReferences(customization) ||
                GetNativeControlReferenceCallsIn(customization) > 5 ||
                ReferencesOpen4glDynamicApi(customization) ||
                UsesSql(customization))
            {
                rating.Type = ComplexityType.Extreme;

                if (ReferencesOpen4glDynamicApi(customization))
                {
                    rating.Factor *= 2;
                }

                if (UsesSql(customization))
                {
                    rating.Factor *= 3;
                }

                // This multiplies by 1.5 once per full 500 lines. For 1200 lines the loop runs at
                // 1200 and 700, giving × 2.25.
                for (int linesOfCodeLeft = customization.LinesOfCode; linesOfCodeLeft >= 500; linesOfCodeLeft -= 500)
                {
                    rating.Factor *= 1.5m;
                }
            }
            else if (customization.LinesOfCode >= 40 ||
                     CustomEpiUltraGridsIn(customization) > 0 ||
                     ReferencesSearchFunctions(customization))
            {
                rating.Type = ComplexityType.Major;
            }
            else
            {
                rating.Type = ComplexityType.Minor;
            }
            return rating;
        }


        /// <summary>
        /// Factor is 1 on entry, so it ends as the tier multiplier: up to 15 controls gives 0.5,
        /// 16–35 gives 1, 36–50 gives 2 and over 50 gives 3.
        /// </summary>
        private void SetInitialFactorBasedOnCustomControlsOf(UICustomization customization, FactorBasedComplexityRating rating)
        {
            if (customization.NewControls <= 15)
            {
                rating.Factor *= .5m;
            }
            else if (customization.NewControls <= 35)
            {
                rating.Factor *= 1;
            }
            else if (customization.NewControls <= 50)
            {
                rating.Factor *= 2;
            }
            else
            {
                rating.Factor *= 3;
            }
        }


        private int CustomEpiUltraGridsIn(UICustomization customization)
        {
            // Elements are matched by local name, so XML namespaces are ignored. The control type
            // must equal the string exactly, case included.
            return (from controls in customization.Xml().DescendantsNamed("Controls")
                from control in controls.DescendantsNamed("ControlType")
                where control.Value == "Brironix.Mfg.UI.FrameWork.EpiUltraGrid"
                select control).Count();
        }


        private bool AddsAssemblyReferences(UICustomization customization)
        {
            return (from controls in customization.Xml().DescendantsNamed("Controls")
                from control in controls.DescendantsNamed("ControlType")
                where control.Value == "AssemblyReference"
                select control).Any();
        }


        private int GetNativeControlReferenceCallsIn(UICustomization customization)
        {
            // The character classes match a literal dot and parenthesis. More than five
            // occurrences makes the customization Extreme.
            return customization.SourceCode().MatchCountFor(@"csm[.]GetNativeControlReference[(]");
        }


        private bool ReferencesOpen4glDynamicApi(UICustomization customization)
        {
            return customization.SourceCode().Matches(@"Progress.Open4GL.DynamicAPI");
        }


        private bool UsesSql(UICustomization customization)
        {
            // A match on any one of the three alternatives counts as SQL use.
            return customization.SourceCode().Matches(@"(SqlDataAdapter|SqlConnection|System.Data.SqlClient)");
        }


        private bool ReferencesSearchFunctions(UICustomization customization)
        {
            return customization.SourceCode().Matches("SearchFunctions");
        }

        #endregion


        #region BPMDirective


        private void RateComplexityOf(IEnumerable<BPMDirective> directives)
        {
            foreach (var directive in directives)
            {
                directive.SetComplexity(ComplexityRatingFor(directive));
            }
        }


        /// <summary>
        /// The checks are separate ifs, not else-ifs, so a later match overrides an earlier tier.
        /// There is no control-count step, so the score is the line count, or double it for the
        /// persistent-run case. For example, 30 lines with such a run is Extreme with a score of
        /// 60.
        /// </summary>
        private IComplexityRating ComplexityRatingFor(BPMDirective directive)
        {
            var rating = new FactorBasedComplexityRating(directive.LinesOfCode);

            if (directive.LinesOfCode < 20)
            {
                rating.Type = ComplexityType.Minor;
            }
            if (directive.LinesOfCode >= 20 && directive.LinesOfCode < 60)
            {
                rating.Type = ComplexityType.Major;
            }
            if (directive.LinesOfCode >= 60 ||
                HasARunStatement(directive) ||
                ReferencesAProcedureFile(directive))
            {
                rating.Type = ComplexityType.Extreme;
            }
            if (RunsAPersistentProcedureOutsideItsBo(directive))
            {
                rating.Type = ComplexityType.Extreme;
                rating.Factor *= 2;
            }
            return rating;
        }


        /// <summary>
        /// Wraps a fixed regex as a per-directive factory so both forms share one implementation.
        /// </summary>
        private static Predicate<BPMDirective> BPMFilePredicate(Regex regex)
        {
            return BPMFilePredicate(_ => regex);
        }


        private static Predicate<BPMDirective> BPMFilePredicate(Func<BPMDirective, Regex> getRegex)
        {
            // The predicate is true when any source file exists and its text matches. Missing
            // files are skipped, and the files are reread on every invocation.
            return directive =>
            {
                var regex = getRegex(directive);
                return directive.SourceFiles.Any(sourceFile => File.Exists(sourceFile.LocalFilePath) &&
                                                               regex.IsMatch(File.ReadAllText(sourceFile.LocalFilePath)));
            };
        }

        /// <summary>
        /// RUN must be preceded by a non-word character or the start of the text, and followed by
        /// whitespace. Without Multiline, ^ matches only at the very start of the file.
        /// </summary>
        readonly Predicate<BPMDirective> HasARunStatement =
            BPMFilePredicate(new Regex(@"([^\w]|^)RUN\s", RegexOptions.IgnoreCase));
        /// <summary>
        /// Matches names like "x.p " or "a.w(". The trailing non-word character must be present, so
        /// a name at the very end of the file does not match.
        /// </summary>
        readonly Predicate<BPMDirective> ReferencesAProcedureFile =
            BPMFilePredicate(new Regex(@"\w[.](p|r|w)[^\w]", RegexOptions.IgnoreCase));
        /// <summary>
        /// The regex is built per directive because it embeds the directive's BusinessObject. The
        /// lookahead rejects run targets under bo/&lt;BusinessObject&gt;/ with either slash. Its \s
        /// alternative forces \s+ to consume all the whitespace, so backtracking cannot slip past
        /// the exclusion. The rest of the line must then contain whitespace, PERSISTENT and a
        /// non-word character.
        /// </summary>
        readonly Predicate<BPMDirective> RunsAPersistentProcedureOutsideItsBo =
            BPMFilePredicate(directive => new Regex(
                                              @"([^\w]|^)RUN\s+(?!bo[\\/]" +
                                              directive.BusinessObject +
                                              @"[\\/]|\s)[^\n]+\sPERSISTENT[^\w]",
                                              RegexOptions.IgnoreCase));
        #endregion


        #region BAQ


        private void RateComplexityOf(IEnumerable<BAQ> baqs)
        {
            foreach (var baq in baqs)
            {
                baq.SetComplexity(ComplexityRatingFor(baq));
            }
        }

        private IComplexityRating ComplexityRatingFor(BAQ baq)
        {
            // Extreme is tested first: 7 or more tables, or 10 or more calculated fields. Then
            // Major covers 5–6 tables or 5–9 fields. For example, 5 tables and 2 fields gives
            // Major.
            if (baq.Tables > 6 || baq.CalculatedFields >= 10)
                return new TypeOnlyComplexityRating(ComplexityType.Extreme);
            if (baq.Tables > 4 || baq.CalculatedFields >= 5)
                return new TypeOnlyComplexityRating(ComplexityType.Major);
            return new TypeOnlyComplexityRating(ComplexityType.Minor);
        }


        #endregion
    }


    internal static class Extensions
    {
        public static XDocument Xml(this UICustomization self)
        {
            // A null customization or XmlFile yields a null path. File.Exists returns false for
            // null, so the result is an empty document with no descendants, and every count
            // becomes zero.
            var filePath = self?.XmlFile?.LocalFilePath;
            if (!File.Exists(filePath)) return new XDocument();
            // DTDs are skipped and no resolver is set, so no external resources are fetched while
            // loading.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (var reader = XmlReader.Create(filePath, settings))
            {
                return XDocument.Load(reader);
            }
        }


        public static string SourceCode(this UICustomization self)
        {
            var filePath = self?.CustomizationSourceCode?.LocalFilePath;
            // An empty string produces zero regex matches, so a missing source file fails every
            // source check.
            if (!File.Exists(filePath)) return "";
            return File.ReadAllText(filePath);
        }


        public static IEnumerable<XElement> DescendantsNamed(this XDocument self, string name)
        {
            return self.Descendants().Where(descendant => descendant.Name.LocalName == name);
        }


        public static IEnumerable<XElement> DescendantsNamed(this XElement self, string name)
        {
            return self.Descendants().Where(descendant => descendant.Name.LocalName == name);
        }


        public static bool Matches(this string self, string regex)
        {
            return self.MatchCountFor(regex) > 0;
        }


        public static int MatchCountFor(this string self, string regex)
        {
            // The pattern is used with no options, so matching is case-sensitive.
            return Regex.Matches(self, regex).Count;
        }
    }


    /// <summary>
    /// The score scales the line count by a mutable Factor that starts at 1 and is multiplied by
    /// the rater's rules.
    /// </summary>
    internal class FactorBasedComplexityRating : IComplexityRating
    {
        private int LinesOfCode { get; }
        public decimal Factor { get; set; } = 1;


        public FactorBasedComplexityRating(int linesOfCode)
        {
            LinesOfCode = linesOfCode;
        }

        #region IComplexityRating

        public ComplexityType Type { get; set; }
        /// <summary>
        /// Rounds up. For example, 15 lines × 0.5 = 7.5 gives 8.
        /// </summary>
        public int Score => (int)Math.Ceiling(LinesOfCode * Factor);

        #endregion
    }


    internal class TypeOnlyComplexityRating : IComplexityRating
    {
        public ComplexityType Type { get; }
        /// <summary>
        /// This rating has no line count, so the score is the constant -1 and only Type carries
        /// meaning.
        /// </summary>
        public int Score => -1;


        public TypeOnlyComplexityRating(ComplexityType type)
        {
            Type = type;
        }
    }
}
