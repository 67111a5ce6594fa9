/*
 * Hashes a string from its characters alone, so the same text gives the same number in every
 * process; the unsigned and 16-bit variants reinterpret or mask the signed result.
 */
namespace Dorlenia.ExtendStrings
{
    public static class StringExtension
    {

        public static int GetStableHashCode(this string str)
        {
            unchecked
            {
                int hash1 = 5381;
                int hash2 = hash1;

                // Two accumulators alternate: even-index characters feed hash1 and odd-index ones
                // feed hash2, with arithmetic wrapping. Scanning stops at the end of the string or
                // at the first '\0'.
                for (int i = 0; i < str.Length && str[i] != '\0'; i += 2)
                {
                    hash1 = ((hash1 << 5) + hash1) ^ str[i];
                    if (i == str.Length - 1 || str[i + 1] == '\0')
                        break;
                    hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
                }

                return hash1 + (hash2 * 1566083941);
            }
        }
              
        public static uint GetStableUnsignedHashCode(this string str)
        {
          return (uint) GetStableHashCode(str);
        }

        public static uint Get16BitStableHashCode(this string str)
        {
            int k = GetStableHashCode(str);
            // Keeps the low 16 bits, so the result lies in 0..65535.
            return (uint)(k & 0xFFFF);
        }

    }


}
