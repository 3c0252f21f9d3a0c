namespace MD5
{
    /// <summary>The MD5 hash that TorranorAdControl names, over the framework's MD5.</summary>
    public class MD5Managed
    {
        /// <summary>
        /// Returns a new 16-byte digest. A null buffer throws ArgumentNullException.
        /// </summary>
        public byte[] ComputeHash(byte[] buffer)
        {
            return System.Security.Cryptography.MD5.HashData(buffer);
        }
    }
}
