using System;
using System.IO;
using System.Security.Cryptography;

namespace IxriNo.Utilities
{
    /// <summary> Computes a hash value to a stream of incoming data. </summary>
    public class HashingStream : Stream
    {
        /// <inheritdoc/>
        public override bool CanRead => false;

        /// <inheritdoc/>
        public override bool CanSeek => false;

        /// <inheritdoc/>
        public override bool CanWrite => true;

        /// <inheritdoc/>
        public override long Length => throw new NotSupportedException();

        /// <inheritdoc/>
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        /// <summary> Gets a hexadecimal representation of the hash. </summary>
        public string HashString => Hashing.HashToHexString(GetHash());

        /// <summary> Creates a new hashing stream. </summary>
        /// <param name="hashAlgorithmName"> The name of the hash algorithm. </param>
        /// <param name="passthrough"> A stream to pass through to. </param>
        /// <param name="keepPassthroughOpen">
        /// A value indicating whether closing the hashing stream should close the
        /// passthrough stream.
        /// </param>
        public HashingStream(string hashAlgorithmName, Stream? passthrough = null, bool keepPassthroughOpen = false) : this(HashAlgorithm.Create(hashAlgorithmName), passthrough, keepPassthroughOpen)
        {
        }

        /// <summary> Creates a new hashing stream. </summary>
        /// <param name="hashAlgorithm"> The hashing algorithm. </param>
        /// <param name="passthrough"> A stream to pass through to. </param>
        /// <param name="keepPassthroughOpen">
        /// A value indicating whether closing the hashing stream should close the
        /// passthrough stream.
        /// </param>
        public HashingStream(HashAlgorithm hashAlgorithm, Stream? passthrough = null, bool keepPassthroughOpen = false)
        {
            mHashAlgorithm = hashAlgorithm ?? throw new ArgumentNullException(nameof(hashAlgorithm));
            mPassthrough = passthrough;
            mKeepPassthroughOpen = keepPassthroughOpen;
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // The passthrough stream is disposed unless keepPassthroughOpen was set.
            base.Dispose(disposing);

            if (disposing)
            {
                mHashAlgorithm.Dispose();

                if (!mKeepPassthroughOpen)
                {
                    mPassthrough?.Dispose();
                }
            }
        }

        /// <summary> Gets the hash value as an array of bytes. </summary>
        /// <returns> The hash value. </returns>
        /// <exception cref="InvalidOperationException"> Thrown if the stream has not been finalised </exception>
        public byte[] GetHash()
        {
            if (!mIsFinalised)
            {
                throw new InvalidOperationException("This hashing stream has not been finalised yet");
            }

            // The hash is only valid after Finalise has run.
            return mHashAlgorithm.Hash;
        }

        /// <inheritdoc/>
        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // The passthrough stream receives the data before it is hashed, so a failing
            // passthrough write leaves the hash untouched.
            mPassthrough?.Write(buffer, offset, count);
            WriteToHashingBuffer(buffer, offset, count);
        }

        private void WriteToHashingBuffer(byte[] buffer, int offset, int count)
        {
            // Writing after Finalise would change data that the finished hash no longer covers.
            if (mIsFinalised)
            {
                throw new InvalidOperationException("Already finalised");
            }

            // Put into redundant buffer first
            int bytesFittingBeforeBufferBecomesFull = Math.Min(count, mBuffer.Length - mBufferPosition);
            // Copies only what still fits in the buffer; the rest is handled by the recursive call
            // below.
            Buffer.BlockCopy(buffer, offset, mBuffer, mBufferPosition, bytesFittingBeforeBufferBecomesFull);
            mBufferPosition += bytesFittingBeforeBufferBecomesFull;

            // If we have filled the buffer, flush it
            if (mBufferPosition == mBuffer.Length)
            {
                // Send the block for hashing - MS docs claim it might need to read from the end of the buffer, so we cannot re-use it
                int bytesConsumedByHashFunction = mHashAlgorithm.TransformBlock(mBuffer, 0, mBuffer.Length, mBuffer, 0);

                // Move remaining bytes to front of buffer
                mBufferPosition = mBuffer.Length - bytesConsumedByHashFunction;
                // If the hash function consumed less than the full buffer, the leftover tail moves
                // to the front and is hashed later.
                if (mBufferPosition != 0)
                {
                    Buffer.BlockCopy(mBuffer, bytesConsumedByHashFunction, mBuffer, 0, mBufferPosition);
                }
            }

            // If some data remained, write it recursively
            if (bytesFittingBeforeBufferBecomesFull < count)
            {
                // Each call fills the buffer at most once, so the recursion depth grows with count
                // divided by the 10 KiB buffer size.
                WriteToHashingBuffer(buffer, offset + bytesFittingBeforeBufferBecomesFull, count - bytesFittingBeforeBufferBecomesFull);
            }
        }

        /// <inheritdoc/>
        public override void Flush()
        {
            mPassthrough?.Flush();
        }

        /// <summary> Finalises the hash. Must be called before attempting to read the hash value. </summary>
        public void Finalise()
        {
            // The flag is set before the final transform; a second call would transform again, so
            // call Finalise only once.
            mIsFinalised = true;
            // Bytes still waiting in the buffer are hashed here as the last block.
            mHashAlgorithm.TransformFinalBlock(mBuffer, 0, mBufferPosition);
        }

        private readonly byte[] mBuffer = new byte[10 * 1024];
        private readonly HashAlgorithm mHashAlgorithm;
        private readonly Stream? mPassthrough;
        private readonly bool mKeepPassthroughOpen;
        private int mBufferPosition;
        private bool mIsFinalised;
    }
}
