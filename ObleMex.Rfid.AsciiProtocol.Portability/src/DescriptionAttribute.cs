/*
 * Tags properties with a description string that only the constructor sets; the compiler rejects
 * the attribute on anything but a property.
 */
using System;

namespace ObleMex.Rfid.AsciiProtocol.Portability
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DescriptionAttribute : Attribute
    {
        public DescriptionAttribute(string description)
        {
            this.Description = description;
        }

        public string Description { get; private set; }
    }
}
