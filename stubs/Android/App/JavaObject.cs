// Stands in for Java.Lang (Object, ICharSequence, String), the base of every Android binding type.
using System;

namespace Java.Lang
{
    public partial class Object : IDisposable
    {
        public virtual void Dispose() { }
    }

    public partial interface ICharSequence
    {
        string ToString();
    }

    public sealed partial class String : Object, ICharSequence
    {
        readonly string value;

        public String(string value)
        {
            this.value = value ?? "";
        }

        public override string ToString() => value;
    }
}
