/*
 * Plain INamedReader that holds a display name and an info line and raises PropertyChanged when
 * either changes, so bound views update. Both setters go through Set, which compares old and new
 * values with object.Equals, stores the new value and raises the event under the calling
 * property's name, filled in by CallerMemberName; assigning an equal value raises nothing.
 */
namespace ObleMex.Rfid.AsciiProtocol.Platforms
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using ObleMex.Rfid.AsciiProtocol.Extensions;

    public class NamedReader : INamedReader, INotifyPropertyChanged
    {
        private string displayInfoLine;
        private string displayName;

        public event PropertyChangedEventHandler PropertyChanged;

        public string DisplayInfoLine
        {
            get
            {
                return this.displayInfoLine;
            }

            set
            {
                this.Set(ref this.displayInfoLine, value);
            }
        }

        public string DisplayName
        {
            get
            {
                return this.displayName;
            }

            set
            {
                this.Set(ref this.displayName, value);
            }
        }

        public override string ToString()
        {
            // Uses the runtime type name, so a subclass shows its own type, e.g. "NamedReader
            // Reader1" for the base class.
            return this.GetType().Name + " " + this.DisplayName;
        }

        /// <summary>
        /// Implements a property setter while supporting on property changed notification.
        /// </summary>
        /// <returns>True if the value has changed.</returns>
        protected virtual bool Set<TField>(ref TField field, TField value, [CallerMemberName] string propertyName = "")
        {
            if (!object.Equals(field, value))
            {
                field = value;
                this.RaisePropertyChanged(propertyName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Raise the property changed event.
        /// </summary>
        /// <param name="propertyName">Caller of this method, or specific property that has changed.</param>
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Invokes a local copy of the handler, so a handler removed on another thread between
            // the check and the call causes no null reference.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
