namespace Sfb.Shared.VncProxy
{
    /// <summary>
    /// The RFB encoding numbers.
    /// </summary>
    public static class EncodingType
    {
        /// <summary>
        /// Raw pixels.
        /// </summary>
        public const int Raw = 0;

        /// <summary>
        /// A copy of another screen area.
        /// </summary>
        public const int CopyRect = 1;

        /// <summary>
        /// Zlib-compressed raw pixels.
        /// </summary>
        public const int Zlib = 6;
    }
}
