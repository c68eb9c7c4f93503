namespace ObleMex.Rfid
{
    /// <summary>
    /// Convenience methods for TagFilter.
    /// </summary>
    public static class TagFilterExtensions
    {
        /// <summary>
        /// Report the supplied fields for the filtered transponders.
        /// </summary>
        /// <param name="filter">Tag filter.</param>
        /// <param name="fields">Tag fields to report.</param>
        public static TagFilterFields Report(this TagFilter filter, TagFields fields)
        {
            // Neither argument is checked, so a null filter is carried into the pair.
            return new TagFilterFields(filter, fields);
        }

        /// <summary>
        /// Report the default fields for the filtered transponders.
        /// </summary>
        /// <param name="filter">Tag filter.</param>
        public static TagFilterFields ReportDefaults(this TagFilter filter)
        {
            // The default report contains only the EPC field.
            return new TagFilterFields(filter, TagFields.Epc);
        }
    }
}
