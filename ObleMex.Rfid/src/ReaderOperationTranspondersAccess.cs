/*
 * Adds a tag access to the transponder operation: the override puts Access into the tuple sent to
 * the reader on each pass, beside Filter and Report.
 */
using ObleMex.Rfid.AsciiOperations;

namespace ObleMex.Rfid
{
    /// <summary>
    /// Performs an operation on a set of transponders.
    /// </summary>
    public class ReaderOperationTranspondersAccess : ReaderOperationTransponders, IReaderOperationTranspondersAccess
    {
        public ReaderOperationTranspondersAccess()
            : base()
        {
            // Replaces the name set by the base constructor.
            this.Name = "TransponderAccess";
        }

        public TagAccess Access { get; set; }

        protected override TagAccessFilterFields AccessFilterFields
        {
            get
            {
                return new TagAccessFilterFields(this.Access, this.Filter, this.Report);
            }
        }
    }
}
