/*
 * Declares a checksum service over file paths or streams, each in a synchronous form and a
 * Task-returning form, with an optional algorithm choice.
 */
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace IxriNo.Common.IO
{
    public enum ChecksumAlgorithm
    {
        None,
        SHA256,
        /// <summary>
        /// Default is an alias of SHA256, so both names share one value.
        /// </summary>
        Default = SHA256
    }

    public interface IChecksumGenerator
    {
        string Checksum(string filePath);

        Task<string> ChecksumAsync(string filePath);

        string Checksum(string filename, ChecksumAlgorithm algorithm);
        Task<string> ChecksumAsync(string filename, ChecksumAlgorithm algorithm);

        string Checksum(Stream stream);
        Task<string> ChecksumAsync(Stream stream);

        string Checksum(Stream stream, ChecksumAlgorithm algorithm);
        Task<string> ChecksumAsync(Stream stream, ChecksumAlgorithm algorithm);
    }
}
