// Stand-in for the AI module's FreeableTextReader (namespace Cyrotor.AI.Common.IO): a reader over a stream
// that the game lends to the AI; the AI frees it once read, and the game takes it back.
using System;
using System.IO;

namespace Cyrotor.AI.Common.IO
{
    public class FreeableTextReader : TextReader
    {
        private readonly TextReader reader;

        public FreeableTextReader(TextReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            this.reader = reader;
            this.IsFree = true;
        }

        public event EventHandler HasBeenFreed;

        public bool IsFree { get; private set; }

        /// <summary>
        /// Lent again: what the reader buffered from the stream's last content is dropped.
        /// </summary>
        public void SetAsUsed()
        {
            this.IsFree = false;
            StreamReader streamReader = this.reader as StreamReader;
            if (streamReader != null)
            {
                streamReader.DiscardBufferedData();
            }
        }

        public void Free()
        {
            if (this.IsFree)
            {
                return;
            }

            this.IsFree = true;
            if (this.HasBeenFreed != null)
            {
                this.HasBeenFreed(this, EventArgs.Empty);
            }
        }

        public override int Peek()
        {
            return this.reader.Peek();
        }

        public override int Read()
        {
            return this.reader.Read();
        }

        public override int Read(char[] buffer, int index, int count)
        {
            return this.reader.Read(buffer, index, count);
        }

        public override string ReadLine()
        {
            return this.reader.ReadLine();
        }

        public override string ReadToEnd()
        {
            return this.reader.ReadToEnd();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.reader.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
