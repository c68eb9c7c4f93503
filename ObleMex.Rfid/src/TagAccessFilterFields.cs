namespace ObleMex.Rfid
{
    /// <summary>
    /// TagAccessFilterFields encapsulates a single TagAccess/TagFilter/TagFields tuple.
    /// </summary>
    public class TagAccessFilterFields
    {
        /// <summary>
        /// Create a TagAccessFilterFields.
        /// </summary>
        /// <param name="access">Tag access criteria.</param>
        /// <param name="filter">Tag filter criteria.</param>
        /// <param name="report">Tag report data fields.</param>
        public TagAccessFilterFields(TagAccess access, TagFilter filter, TagFields report)
        {
            // Nothing is checked or copied, and any part may be null. The second constructor
            // dereferences filterFields, so passing null there throws.
            this.Access = access;
            this.Filter = filter;
            this.Report = report;
        }

        /// <summary>
        /// Create a TagAccessFilterFields.
        /// </summary>
        /// <param name="access">Tag access criteria.</param>
        /// <param name="filterFields">TagFilterFields.</param>
        public TagAccessFilterFields(TagAccess access, TagFilterFields filterFields)
            : this(access, filterFields.Filter, filterFields.Report)
        {
        }

        /// <summary>
        /// Gets the transponder access criteria.
        /// </summary>
        public TagAccess Access { get; private set; }

        /// <summary>
        /// Gets the transponder filter criteria.
        /// </summary>
        public TagFilter Filter { get; private set; }

        /// <summary>
        /// Gets the transponder data fields.
        /// </summary>
        public TagFields Report { get; private set; }
    }
}
