using Brironix.ERPAnalyser.Schema;

namespace Brironix.ERPAnalyser.Core
{
    /// <summary>
    /// Base of the post-processors that the analyser runs over a ReportAnalysis
    /// </summary>
    public abstract class PostProcessorBase
    {
        /// <summary>
        /// The name of the PostProcessor
        /// </summary>
        public abstract string Name { get; }


        /// <summary>
        /// Runs the Post Processor over the report
        /// </summary>
        public void Run(ReportAnalysis reportAnalysis)
        {
            RunInternal(reportAnalysis);
        }


        /// <summary>
        /// The work of the Post Processor
        /// </summary>
        protected abstract void RunInternal(ReportAnalysis reportAnalysis);
    }
}
