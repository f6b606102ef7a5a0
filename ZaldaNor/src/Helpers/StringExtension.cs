/*
 * Turns a string into exactly outCount bytes, taking the low byte of each char, cutting off extra
 * characters and padding short strings with zeros.
 */
namespace ZaldaNor.Helpers
{
    internal static class StringExtension
    {
        public static byte[] ToArray(this string str, int outCount)
        {
            byte[] ret = new byte[outCount];

            for(var i = 0; i < outCount; i++)
            {
                if(i < str.Length)
                {
                    ret[i] = (byte)str[i];
                }
                else
                {
                    ret[i] = 0;
                }
            }

            return ret;
        }
    }
}
