namespace ObleMex.Rfid.AsciiProtocol.Platforms
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// We can't use the Stream for async operation in UWP since all the framework
    /// uses the WinRT asynchronous pattern, this also reduces us to a minimum set
    /// of methods required since Streams offer a number of shim methods.
    /// </summary>
    public interface ISerialStream : IDisposable
    {
        /// <summary>
        /// Asynchronously read from the buffer.
        /// </summary>
        /// <returns>The number of bytes read</returns>
        Task<int> ReadAsync(byte[] buffer, int offset, int count);

        /// <summary>
        /// Asynchronously write to the buffer.
        /// </summary>
        /// <returns>Complete when all the data has been written.</returns>
        Task WriteAsync(byte[] buffer, int offset, int count);
    }
}
