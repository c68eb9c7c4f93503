namespace ObleMex.Rfid
{
    /// <summary>
    /// TagFilterFields encapsulates a single TagFilter/TagFields tuple.
    /// </summary>
    public class TagFilterFields
    {
        /// <summary>
        /// Create a TagFilterFields.
        /// </summary>
        /// <param name="filter">Tag filter criteria.</param>
        /// <param name="report">Tag report data fields.</param>
        public TagFilterFields(TagFilter filter, TagFields report)
        {
            // Both values are stored as given, without checks.
            this.Filter = filter;
            this.Report = report;
        }

        /// <summary>
        /// Gets the transponder filter criteria.
        /// </summary>
        public TagFilter Filter { get; private set; }

        /// <summary>
        /// Gets the transponder data fields.
        /// </summary>
        public TagFields Report { get; private set; }

        /// <summary>
        /// Includes the specified report fields into the configured report fields.
        /// </summary>
        /// <param name="fields">Fields to include in the report.</param>
        /// <returns>TagFilterFields containing the specified report fields.</returns>
        public TagFilterFields Include(TagFields fields)
        {
            // TagFields are combined as flags. When no new field is added the same instance is
            // returned; otherwise a new pair shares the filter.
            var updatedReport = this.Report | fields;
            if (updatedReport == this.Report)
                return this;
            return new TagFilterFields(this.Filter, updatedReport);
        }

        /// <summary>
        /// Excludes the specified report fields from the TagFields tuple.
        /// </summary>
        /// <param name="fields">Report fields to exclude.</param>
        /// <returns>TagFilterFields minus specified report fields.</returns>
        public TagFilterFields Exclude(TagFields fields)
        {
            // Clears the given flags. Excluding fields that are not present returns this.
            var updatedReport = this.Report & ~fields;
            if (updatedReport == this.Report)
                return this;
            return new TagFilterFields(this.Filter, updatedReport);
        }
    }
}
