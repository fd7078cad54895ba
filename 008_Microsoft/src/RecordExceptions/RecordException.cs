/*
 * Gives exceptions record syntax while equality and hashing stay by reference. Message returns the
 * constructor text when present, otherwise text built by PrintMembers into a fresh builder.
 */
using System;
using System.Text;

namespace RecordExceptions
{
    public abstract record RecordException : Exception
    {
        protected virtual Type EqualityContract => typeof(RecordException);

        public override string Message => Msg ?? GenerateRecordMessage();

        private string Msg { get; init; }

        /// <summary>
        /// Stores msg separately so Message can tell a supplied text from a null one.
        /// </summary>
        public RecordException(string msg, Exception InnerException = null) : base(msg, InnerException) => Msg = msg;
        public RecordException(Exception InnerException = null) : base(null, InnerException) { }

        protected RecordException(RecordException original) : this(original.Msg, original.InnerException) { }

        public string GenerateRecordMessage()
        {
            var b = new StringBuilder();
            PrintMembers(b);
            return b.ToString();
        }

        public override string ToString() => base.ToString();

        protected virtual bool PrintMembers(StringBuilder builder)
        {
            // A fresh builder from GenerateRecordMessage is empty, so this base version writes
            // nothing there and returns false.
            if (builder.Length == 0)
                return false;

            builder.Clear();
            builder.AppendLine(base.ToString());
            builder.Append(GetType().Name);
            builder.Append(" properties: { ");
            return false;
        }

        public override int GetHashCode() => base.GetHashCode();

        public virtual bool Equals(RecordException other) => ReferenceEquals(other, this);

        public void Deconstruct(out string Msg, out Exception InnerException)
        {
            // Yields Message, so a null stored text comes out as the generated one.
            Msg = Message;
            InnerException = this.InnerException;
        }
    }
}
