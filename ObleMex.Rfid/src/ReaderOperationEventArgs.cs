using System;

namespace ObleMex.Rfid
{
    /// <summary>
    /// Reader operation event arguments.
    /// </summary>
    public class ReaderOperationEventArgs : EventArgs
    {
        /// <summary>
        /// Stores the state as given; the Active, Disabled and Inactive properties and FromState
        /// all build their instances through this constructor.
        /// </summary>
        public ReaderOperationEventArgs(ReaderOperationState state)
        {
            State = state;
        }

        public ReaderOperationState State { get; private set; }

        /// <summary>
        /// Gets event arguments corresponding to the <c>Active</c> operation state.
        /// </summary>
        public static ReaderOperationEventArgs Active
        {
            get
            {
                // A new instance is built on every read, so two reads are never the same object
                // and handlers should compare State, not references.
                return new ReaderOperationEventArgs(ReaderOperationState.Active);
            }
        }

        /// <summary>
        /// Gets event arguments corresponding to the <c>Disabled</c> operation state.
        /// </summary>
        public static ReaderOperationEventArgs Disabled
        {
            get
            {
                return new ReaderOperationEventArgs(ReaderOperationState.Disabled);
            }
        }

        /// <summary>
        /// Gets event arguments corresponding to the <c>Inactive</c> operation state.
        /// </summary>
        public static ReaderOperationEventArgs Inactive
        {
            get
            {
                return new ReaderOperationEventArgs(ReaderOperationState.Inactive);
            }
        }

        /// <summary>
        /// Only Active, Disabled and Inactive are mapped. Any other value, such as an undefined
        /// cast, throws ArgumentOutOfRangeException.
        /// </summary>
        public static ReaderOperationEventArgs FromState(ReaderOperationState state)
        {
            switch (state)
            {
                case ReaderOperationState.Active:
                    return Active;
                case ReaderOperationState.Disabled:
                    return Disabled;
                case ReaderOperationState.Inactive:
                    return Inactive;
                default:
                    throw new ArgumentOutOfRangeException("state", string.Format("ReaderOperationState is not known {0}", state));
            }
        }
    }
}
