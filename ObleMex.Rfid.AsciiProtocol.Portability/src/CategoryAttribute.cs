/*
 * Tags properties with a category string that only the constructor sets; the compiler rejects the
 * attribute on anything but a property.
 */
using System;

namespace ObleMex.Rfid.AsciiProtocol.Portability
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CategoryAttribute : Attribute
    {
        public CategoryAttribute(string category)
        {
            this.Category = category;
        }

        public string Category { get; private set; }
    }
}
