/*
 * Adds a GetTypes extension on Assembly that returns the assembly's DefinedTypes as TypeInfo
 * values.
 */
using System.Collections.Generic;
using System.Reflection;

namespace ObleMex.Rfid.AsciiProtocol.Portability
{
    public static class ReflectionExtensions
    {
        public static IEnumerable<TypeInfo> GetTypes(this Assembly assembly)
        {
            return assembly.DefinedTypes;
        }
    }
}
