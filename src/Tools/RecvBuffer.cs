using System;

namespace FenteVia.Tools
{
    /// <summary>
    /// 接收缓冲区，Buffer中前DataSize个字节有效
    /// </summary>
    class RecvBuffer
    {
        public byte[] Buffer { get; private set; } = new byte[0];

        public int DataSize { get; private set; }

        /// <summary>
        /// Each call copies the whole buffer into a new array, so Buffer.Length always equals
        /// DataSize; count must not exceed data.Length.
        /// </summary>
        public void Append(byte[] data, int count)
        {
            byte[] newBuffer = new byte[DataSize + count];
            Array.Copy(Buffer, newBuffer, DataSize);
            Array.Copy(data, 0, newBuffer, DataSize, count);
            Buffer = newBuffer;
            DataSize += count;
        }
    }
}
