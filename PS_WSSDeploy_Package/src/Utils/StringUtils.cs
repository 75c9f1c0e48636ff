/*
 * Converts between strings and bytes with Encoding.Default, so characters outside that encoding
 * don't round-trip.
 */
using System.Text;

namespace PS_WSSDeploy_Package.Utils
{
    public static class StringUtils
    {
        public static byte[] StrToByteArray(string str)
        {
            return Encoding.Default.GetBytes(str);
        }

        public static string ByteArrayToStr(byte[] array)
        {
            return Encoding.Default.GetString(array);
        }
    }
}
