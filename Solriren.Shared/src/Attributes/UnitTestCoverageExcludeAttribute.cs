namespace Solriren.Shared.Attributes
{
    using System;

    /// <summary>
    /// Attribute for tagging unit test coverage exclusions.
    /// </summary>
    [AttributeUsage(
            AttributeTargets.Assembly | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Class,
           Inherited = false)]
    [UnitTestCoverageExclude("Deferred")]
    public class UnitTestCoverageExcludeAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnitTestCoverageExcludeAttribute"/> class.
        /// </summary>
        /// <param name="reason">Business reason for lack of coverage</param>
        public UnitTestCoverageExcludeAttribute(string reason)
        {
            // Checked at construction, so an empty or null reason throws only when the attribute
            // is read through reflection. A whitespace-only reason still passes.
            if (string.IsNullOrEmpty(reason))
            {
                throw new InvalidOperationException("A reason must be provided.");
            }
        }
    }
}
