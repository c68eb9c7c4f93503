// Stands in for Android.Text: text watchers and the editable text of a TextView.
using System;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassNumber = 2,
    }

    public partial interface IEditable : Java.Lang.ICharSequence
    {
    }

    public partial interface ITextWatcher
    {
        void AfterTextChanged(IEditable s);
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
    }

    /// <summary>The one editable text object of a TextView; it reads the view's current text.</summary>
    sealed class Editable : Java.Lang.Object, IEditable
    {
        readonly Func<string> text;

        public Editable(Func<string> text)
        {
            this.text = text;
        }

        public override string ToString() => text();
    }
}
