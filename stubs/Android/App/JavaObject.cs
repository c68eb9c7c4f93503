// Stands in for Java.Lang.Object, the base of every Android binding type.
using System;

namespace Java.Lang
{
    public partial class Object : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public virtual void Dispose()
        {
            IsDisposed = true;
        }
    }
}
