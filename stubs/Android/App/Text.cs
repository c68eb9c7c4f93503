// Stands in for Android.Text: text watchers and the editable text of a TextView.
using System;
using System.Collections.Generic;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        ClassDatetime = 4,
        TextVariationPassword = 128,
        NumberFlagSigned = 4096,
        NumberFlagDecimal = 8192,
        NumberVariationPassword = 16,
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

    public partial class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount)
        {
            Text = text;
            Start = start;
            BeforeCount = beforeCount;
            AfterCount = afterCount;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public partial class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable)
        {
            Editable = editable;
        }

        public IEditable Editable { get; }
    }
}
