using System.Collections.Generic;

namespace Brironix.ERPAnalyser.Schema
{
    /// <summary>
    /// The analyser's report
    /// </summary>
    public class ReportAnalysis
    {
        /// <summary>
        /// The customisations found in the analysed system
        /// </summary>
        public CustomAnalysis Custom { get; set; } = new CustomAnalysis();
    }


    /// <summary>
    /// The Custom part of a report: every item that the Complexity Rater rates
    /// </summary>
    public class CustomAnalysis
    {
        public List<UICustomization> UICustomizations { get; set; } = new List<UICustomization>();
        public List<BPMDirective> MethodDirectives { get; set; } = new List<BPMDirective>();
        public List<BPMDirective> DataDirectives { get; set; } = new List<BPMDirective>();
        public List<BPMDirective> BAQMethodDirectives { get; set; } = new List<BPMDirective>();
        public List<BAQ> UpdatableBAQs { get; set; } = new List<BAQ>();
        public List<BAQ> NonUpdatableBAQs { get; set; } = new List<BAQ>();
    }


    /// <summary>
    /// An item of the report that keeps a complexity rating
    /// </summary>
    public abstract class RatedItem
    {
        public ComplexityType Complexity { get; set; }
        public int ComplexityScore { get; set; }


        /// <summary>
        /// Keeps the rating's type and score on the item
        /// </summary>
        public void SetComplexity(IComplexityRating rating)
        {
            Complexity = rating.Type;
            ComplexityScore = rating.Score;
        }
    }


    public class UICustomization : RatedItem
    {
        public int LinesOfCode { get; set; }
        public int NewControls { get; set; }
        public SourceFile XmlFile { get; set; }
        public SourceFile CustomizationSourceCode { get; set; }
    }


    public class BPMDirective : RatedItem
    {
        public int LinesOfCode { get; set; }
        public string BusinessObject { get; set; }
        public List<SourceFile> SourceFiles { get; set; } = new List<SourceFile>();
    }


    public class BAQ : RatedItem
    {
        public int Tables { get; set; }
        public int CalculatedFields { get; set; }
    }


    /// <summary>
    /// A file of the analysed system, copied to the local disk
    /// </summary>
    public class SourceFile
    {
        public string LocalFilePath { get; set; }
    }


    /// <summary>
    /// A complexity type with its score
    /// </summary>
    public interface IComplexityRating
    {
        ComplexityType Type { get; }
        int Score { get; }
    }


    public enum ComplexityType
    {
        Minor,
        Major,
        Extreme
    }
}
