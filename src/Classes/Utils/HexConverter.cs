using System;

namespace WiFiScanner.Classes.Utils
{
    /// <summary>
    /// Turns hex text into bytes.
    /// </summary>
    public static class HexConverter
    {
        /// <summary>
        /// Reads hex text such as "dd 05 00 50" or "dd050050" (spaces, colons and dashes are
        /// ignored) into bytes.
        /// </summary>
        public static byte[] ToByteArray(string hex)
        {
            if (string.IsNullOrEmpty(hex))
            {
                return new byte[0];
            }
            hex = hex.Replace(" ", "").Replace(":", "").Replace("-", "");
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }
    }
}
