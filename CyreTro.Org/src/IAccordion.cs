using System;

namespace CyreTro.Org
{
    /// <summary>
    /// Interface for an accordion/collapsing container that can expand or collapse its content.
    /// </summary>
    public interface IAccordion : IDisposable
    {
        /// <summary>
        /// Gets whether the accordion is currently expanded.
        /// </summary>
        bool Expanded { get; }
        
        /// <summary>
        /// Gets the height value to use when the accordion is expanded.
        /// </summary>
        string ExpandedHeight { get; }
        
        /// <summary>
        /// Gets the height value to use when the accordion is collapsed.
        /// </summary>
        string CollapsedHeight { get; }
        
        /// <summary>
        /// Toggles the expanded/collapsed state.
        /// </summary>
        void Toggle();
        
        /// <summary>
        /// Toggles the expanded/collapsed state with a specific height.
        /// </summary>
        /// <param name="aHeight">The height to use for this toggle operation</param>
        void Toggle(string aHeight);
        
        /// <summary>
        /// Sets the accordion to a specific expanded/collapsed state.
        /// </summary>
        /// <param name="aExpanded">True to expand, false to collapse</param>
        bool Toggle(bool aExpanded);
        
        /// <summary>
        /// Sets the accordion to a specific expanded/collapsed state with a specific height.
        /// </summary>
        /// <param name="aExpanded">True to expand, false to collapse</param>
        /// <param name="aHeight">The height to use for this operation</param>
        bool Toggle(bool aExpanded, string aHeight);
    }
}
