/*
 * Maps phoneme labels from two recognisers to one shared set of viseme labels through two string
 * lookup tables. The static constructor builds both tables once, before any member is first used,
 * and the two getters do read-only lookups on them. Each getter returns null for a label that is
 * not in its table. Keys are matched exactly, case-sensitively and code point by code point.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zallevel.Unity.Chat.Legacy
{
    /// <summary>
    /// Holds only static state, so there is one copy of each table for the whole application
    /// domain.
    /// </summary>
    internal class Viseme
    {
        /// <summary>
        /// Filled only by InitAmazonMap. It is mostly an identity map, so an Amazon speech-mark
        /// label is accepted only if it already is a known viseme. The one exception is SIL, which
        /// is folded to sil.
        /// </summary>
        internal static Dictionary<string, string> AmazonMap;
        /// <summary>
        /// Many recogniser phones, often variants of one base symbol with diacritics, map to a
        /// single viseme, for example b, bʲ, bː and m all map to p. The field is not readonly, so
        /// code elsewhere in the assembly could replace or change it after construction.
        /// </summary>
        internal static Dictionary<string, string> AllosaurusMap;

        // the values for each output from Amazon Polly API 
        // more details 
        // https://docs.aws.amazon.com/polly/latest/dg/speechmarks.html
        // https://en.wikipedia.org/wiki/Arpabet
        // https://github.com/cmusphinx/cmudict/blob/master/cmudict.phones

        // the values for each output from Allosaurus API 
        // https://github.com/xinjli/allosaurus/blob/master/inventory/zh.json

        static Viseme()
        {
            // Both dictionaries must exist before the Init methods run, because those methods call
            // Add on the fields directly and would throw NullReferenceException on a null field.
            AmazonMap = new Dictionary<string, string>();
            AllosaurusMap = new Dictionary<string, string>();

            // Dictionary.Add throws ArgumentException on a repeated key. Inside a static
            // constructor that surfaces as TypeInitializationException, and the whole class then
            // stays unusable. A duplicate entry added to either Init method breaks every lookup.
            InitAmazonMap();
            InitAllosaurusMap();
        }

        /// <summary>
        /// Each entry is key to viseme, and apart from the SIL entry the key and the value are the
        /// same string.
        /// </summary>
        private static void InitAmazonMap()
        {
            // The default string comparer is case-sensitive, so SIL and sil need separate entries
            // for both spellings to resolve to sil.
            AmazonMap.Add("SIL", "sil");

            // Likewise S and s, T and t, E and e, and O and o are distinct keys that stay distinct
            // visemes.
            AmazonMap.Add("sil", "sil");
            AmazonMap.Add("p", "p");
            AmazonMap.Add("t", "t");
            AmazonMap.Add("S", "S");
            AmazonMap.Add("T", "T");
            AmazonMap.Add("f", "f");
            AmazonMap.Add("k", "k");
            AmazonMap.Add("i", "i");
            AmazonMap.Add("J", "J");
            AmazonMap.Add("r", "r");
            AmazonMap.Add("s", "s");
            AmazonMap.Add("u", "u");
            AmazonMap.Add("@", "@");
            AmazonMap.Add("a", "a");
            AmazonMap.Add("e", "e");
            AmazonMap.Add("E", "E");
            AmazonMap.Add("o", "o");
            AmazonMap.Add("O", "O");
        }

        /// <summary>
        /// Collapses each phone to the nearest viseme, so long, palatalised, labialised, aspirated
        /// and ejective forms all follow their base consonant. Because matching is exact, a phone
        /// that arrives in a different Unicode normalisation form from the key here, such as a
        /// precomposed character against a base letter plus a combining mark, will not be found.
        /// </summary>
        private static void InitAllosaurusMap()
        {
            // SIL goes to the same sil viseme as the Amazon table uses, so silence looks the same
            // whichever recogniser produced it.
            AllosaurusMap.Add("SIL", "sil");

            // The glottal stop moves no visible articulator, so it is treated as silence rather
            // than as a consonant shape.
            AllosaurusMap.Add("ʔ", "sil");

            AllosaurusMap.Add("I", "i");
            AllosaurusMap.Add("a", "a");
            AllosaurusMap.Add("aː", "a");
            AllosaurusMap.Add("ã", "a");
            AllosaurusMap.Add("ă", "a");
            // Voiced and voiceless pairs share a mouth shape, so for example b and p both give p,
            // and d and t both give t.
            AllosaurusMap.Add("b", "p");
            AllosaurusMap.Add("bʲ", "p");
            AllosaurusMap.Add("bʲj", "p");
            AllosaurusMap.Add("bʷ", "p");
            AllosaurusMap.Add("bʼ", "p");
            AllosaurusMap.Add("bː", "p");
            AllosaurusMap.Add("b̞", "p");
            AllosaurusMap.Add("b̤", "p");
            AllosaurusMap.Add("b̥", "p");
            AllosaurusMap.Add("c", "k");
            AllosaurusMap.Add("d", "t");
            // Affricates follow their fricative part: dz and ts give s, while dʒ and tʃ give S.
            // Each one has separate entries with and without the tie bar, such as d͡ʒ.
            AllosaurusMap.Add("dz", "s");
            AllosaurusMap.Add("dʒ", "S");
            AllosaurusMap.Add("dʲ", "t");
            // These d variants give S, whereas plain d and dʲ give t. A lookup therefore depends
            // on the exact diacritic, not on the base letter alone.
            AllosaurusMap.Add("dː", "S");
            AllosaurusMap.Add("d̚", "S");
            AllosaurusMap.Add("d̥", "S");
            AllosaurusMap.Add("d̪", "S");
            AllosaurusMap.Add("d̯", "S");
            AllosaurusMap.Add("d͡z", "s");
            AllosaurusMap.Add("d͡ʑ", "J");
            AllosaurusMap.Add("d͡ʒ", "S");
            AllosaurusMap.Add("d͡ʒː", "S");
            AllosaurusMap.Add("d͡ʒ̤", "S");
            AllosaurusMap.Add("e", "e");
            AllosaurusMap.Add("eː", "e");
            AllosaurusMap.Add("e̞", "e");
            AllosaurusMap.Add("f", "f");
            AllosaurusMap.Add("fʲ", "f");
            AllosaurusMap.Add("fʷ", "f");
            AllosaurusMap.Add("fː", "f");
            AllosaurusMap.Add("gʲ", "k");
            AllosaurusMap.Add("gʲj", "k");
            AllosaurusMap.Add("gʷ", "k");
            AllosaurusMap.Add("gː", "k");
            // Glottal and back fricatives such as h, x, ɣ and χ are grouped with k, the velar
            // viseme.
            AllosaurusMap.Add("h", "k");
            AllosaurusMap.Add("hʷ", "k");
            AllosaurusMap.Add("i", "i");
            AllosaurusMap.Add("ij", "i");
            AllosaurusMap.Add("iː", "i");
            AllosaurusMap.Add("i̞", "i");
            AllosaurusMap.Add("i̥", "i");
            AllosaurusMap.Add("i̯", "i");
            // Glides follow the vowel they are close to: j gives i, and w and ɥ give u.
            AllosaurusMap.Add("j", "i");
            AllosaurusMap.Add("k", "k");
            AllosaurusMap.Add("kx", "k");
            AllosaurusMap.Add("kʰ", "k");
            AllosaurusMap.Add("kʲ", "k");
            AllosaurusMap.Add("kʲj", "k");
            AllosaurusMap.Add("kʷ", "k");
            AllosaurusMap.Add("kʷʼ", "k");
            AllosaurusMap.Add("kʼ", "k");
            AllosaurusMap.Add("kː", "k");
            AllosaurusMap.Add("k̟ʲ", "k");
            AllosaurusMap.Add("k̟̚", "k");
            AllosaurusMap.Add("k͡p̚", "k");
            // Laterals and nasals made at the alveolar ridge, such as l, n and ɫ, share t, while m
            // and ɱ share p.
            AllosaurusMap.Add("l", "t");
            AllosaurusMap.Add("lʲ", "t");
            AllosaurusMap.Add("lː", "t");
            AllosaurusMap.Add("l̪", "t");
            AllosaurusMap.Add("m", "p");
            AllosaurusMap.Add("mʲ", "p");
            AllosaurusMap.Add("mʲj", "p");
            AllosaurusMap.Add("mʷ", "p");
            AllosaurusMap.Add("mː", "p");
            AllosaurusMap.Add("n", "t");
            AllosaurusMap.Add("nj", "t");
            AllosaurusMap.Add("nʲ", "t");
            AllosaurusMap.Add("nː", "t");
            AllosaurusMap.Add("n̪", "t");
            AllosaurusMap.Add("n̺", "t");
            AllosaurusMap.Add("o", "o");
            AllosaurusMap.Add("oː", "o");
            AllosaurusMap.Add("o̞", "o");
            AllosaurusMap.Add("o̥", "o");
            AllosaurusMap.Add("p", "p");
            AllosaurusMap.Add("pf", "p");
            AllosaurusMap.Add("pʰ", "p");
            AllosaurusMap.Add("pʲ", "p");
            AllosaurusMap.Add("pʲj", "p");
            AllosaurusMap.Add("pʷ", "p");
            AllosaurusMap.Add("pʷʼ", "p");
            AllosaurusMap.Add("pʼ", "p");
            AllosaurusMap.Add("pː", "p");
            AllosaurusMap.Add("p̚", "p");
            // Trills, taps and approximant r sounds, including ɾ, ɹ, ʀ and ʁ, all give r.
            AllosaurusMap.Add("r", "r");
            AllosaurusMap.Add("rː", "r");
            AllosaurusMap.Add("s", "s");
            AllosaurusMap.Add("sʲ", "s");
            AllosaurusMap.Add("sʼ", "s");
            AllosaurusMap.Add("sː", "s");
            AllosaurusMap.Add("s̪", "s");
            AllosaurusMap.Add("t", "t");
            AllosaurusMap.Add("ts", "s");
            AllosaurusMap.Add("tsʰ", "s");
            AllosaurusMap.Add("tɕ", "s");
            AllosaurusMap.Add("tɕʰ", "J");
            AllosaurusMap.Add("tʂ", "s");
            AllosaurusMap.Add("tʂʰ", "s");
            AllosaurusMap.Add("tʃ", "S");
            AllosaurusMap.Add("tʰ", "t");
            AllosaurusMap.Add("tʲ", "t");
            AllosaurusMap.Add("tʷʼ", "t");
            AllosaurusMap.Add("tʼ", "t");
            AllosaurusMap.Add("tː", "t");
            AllosaurusMap.Add("t̚", "t");
            AllosaurusMap.Add("t̪", "t");
            AllosaurusMap.Add("t̪ʰ", "t");
            AllosaurusMap.Add("t̪̚", "t");
            AllosaurusMap.Add("t͡s", "s");
            AllosaurusMap.Add("t͡sʼ", "s");
            AllosaurusMap.Add("t͡ɕ", "J");
            AllosaurusMap.Add("t͡ɬ", "s");
            AllosaurusMap.Add("t͡ʃ", "S");
            AllosaurusMap.Add("t͡ʃʲ", "S");
            AllosaurusMap.Add("t͡ʃʼ", "S");
            AllosaurusMap.Add("t͡ʃː", "S");
            AllosaurusMap.Add("u", "u");
            AllosaurusMap.Add("uə", "u");
            AllosaurusMap.Add("uː", "u");
            AllosaurusMap.Add("u͡w", "u");
            AllosaurusMap.Add("v", "f");
            AllosaurusMap.Add("vʲ", "f");
            AllosaurusMap.Add("vʷ", "f");
            AllosaurusMap.Add("vː", "f");
            AllosaurusMap.Add("v̞", "f");
            AllosaurusMap.Add("v̞ʲ", "f");
            AllosaurusMap.Add("w", "u");
            AllosaurusMap.Add("x", "k");
            AllosaurusMap.Add("x̟ʲ", "k");
            AllosaurusMap.Add("y", "u");
            AllosaurusMap.Add("z", "s");
            AllosaurusMap.Add("zj", "s");
            AllosaurusMap.Add("zʲ", "s");
            AllosaurusMap.Add("z̪", "s");
            AllosaurusMap.Add("ä", "a");
            AllosaurusMap.Add("æ", "a");
            AllosaurusMap.Add("ç", "k");
            AllosaurusMap.Add("çj", "k");
            AllosaurusMap.Add("ð", "T");
            AllosaurusMap.Add("ø", "o");
            AllosaurusMap.Add("ŋ", "k");
            AllosaurusMap.Add("ŋ̟", "k");
            AllosaurusMap.Add("ŋ͡m", "k");
            AllosaurusMap.Add("œ", "O");
            AllosaurusMap.Add("œ̃", "O");
            AllosaurusMap.Add("ɐ", "a");
            AllosaurusMap.Add("ɐ̞", "a");
            AllosaurusMap.Add("ɑ", "a");
            AllosaurusMap.Add("ɑ̱", "a");
            AllosaurusMap.Add("ɒ", "O");
            AllosaurusMap.Add("ɓ", "p");
            AllosaurusMap.Add("ɔ", "O");
            AllosaurusMap.Add("ɔ̃", "O");
            AllosaurusMap.Add("ɕ", "J");
            AllosaurusMap.Add("ɕː", "J");
            AllosaurusMap.Add("ɖ̤", "t");
            AllosaurusMap.Add("ɗ", "t");
            AllosaurusMap.Add("ə", "@");
            AllosaurusMap.Add("ɛ", "E");
            AllosaurusMap.Add("ɛ̃", "E");
            AllosaurusMap.Add("ɟ", "J");
            AllosaurusMap.Add("ɡ", "k");
            AllosaurusMap.Add("ɡʲ", "k");
            AllosaurusMap.Add("ɡ̤", "k");
            AllosaurusMap.Add("ɡ̥", "k");
            AllosaurusMap.Add("ɣ", "k");
            AllosaurusMap.Add("ɣj", "k");
            // ɤ and its variants give k here rather than a vowel viseme.
            AllosaurusMap.Add("ɤ", "k");
            AllosaurusMap.Add("ɤɐ̞", "k");
            AllosaurusMap.Add("ɤ̆", "k");
            AllosaurusMap.Add("ɥ", "u");
            AllosaurusMap.Add("ɦ", "k");
            AllosaurusMap.Add("ɨ", "i");
            AllosaurusMap.Add("ɪ", "i");
            AllosaurusMap.Add("ɫ", "t");
            AllosaurusMap.Add("ɯ", "i");
            AllosaurusMap.Add("ɯ̟", "i");
            AllosaurusMap.Add("ɯ̥", "i");
            AllosaurusMap.Add("ɰ", "i");
            AllosaurusMap.Add("ɱ", "p");
            AllosaurusMap.Add("ɲ", "J");
            AllosaurusMap.Add("ɴ", "k");
            AllosaurusMap.Add("ɵ", "o");
            AllosaurusMap.Add("ɸ", "f");
            AllosaurusMap.Add("ɹ", "r");
            AllosaurusMap.Add("ɹ̩", "r");
            AllosaurusMap.Add("ɻ", "r");
            AllosaurusMap.Add("ɻ̩", "r");
            AllosaurusMap.Add("ɽ", "r");
            AllosaurusMap.Add("ɾ", "r");
            AllosaurusMap.Add("ɾj", "r");
            AllosaurusMap.Add("ɾʲ", "r");
            AllosaurusMap.Add("ɾ̠", "r");
            AllosaurusMap.Add("ʀ", "r");
            AllosaurusMap.Add("ʁ", "r");
            AllosaurusMap.Add("ʁ̝", "r");
            AllosaurusMap.Add("ʂ", "S");
            AllosaurusMap.Add("ʃ", "S");
            AllosaurusMap.Add("ʃʲː", "S");
            AllosaurusMap.Add("ʃ͡ɣ", "S");
            AllosaurusMap.Add("ʈ", "t");
            AllosaurusMap.Add("ʉ̞", "u");
            AllosaurusMap.Add("ʊ", "u");
            AllosaurusMap.Add("ʋ", "f");
            AllosaurusMap.Add("ʋʲ", "f");
            AllosaurusMap.Add("ʌ", "E");
            AllosaurusMap.Add("ʎ", "J");
            AllosaurusMap.Add("ʏ", "u");
            AllosaurusMap.Add("ʐ", "S");
            AllosaurusMap.Add("ʑ", "S");
            AllosaurusMap.Add("ʒ", "S");
            AllosaurusMap.Add("ʒ͡ɣ", "S");
            AllosaurusMap.Add("ʝ", "J");
            // β and β̞ give B, a value that the Amazon table has neither as a key nor as a value.
            AllosaurusMap.Add("β", "B");
            AllosaurusMap.Add("β̞", "B");
            AllosaurusMap.Add("θ", "T");
            AllosaurusMap.Add("χ", "k");
            // This key looks the same as the ə entry above but is a different string, since a
            // duplicate would make Add throw. Both give @.
            AllosaurusMap.Add("ә", "@");
            AllosaurusMap.Add("ḁ", "a");
        }

        /// <summary>
        /// A null result means the phone is unknown, and callers must check for it. A null argument
        /// makes ContainsKey throw ArgumentNullException instead of returning null. The check and
        /// the read each look the key up, so every successful call searches the table twice.
        /// </summary>
        internal static string GetAllosaurusViseme(string value)
        {
            if (AllosaurusMap.ContainsKey(value))
                return AllosaurusMap[value];
            else
                return null;
        }

        /// <summary>
        /// Works in the same way on AmazonMap, with the same null result for an unknown label and
        /// the same exception for a null argument. Since that table is almost an identity map, a
        /// non-null result differs from the input only for SIL.
        /// </summary>
        internal static string GetAmazonViseme(string value)
        {
            if (AmazonMap.ContainsKey(value))
                return AmazonMap[value];
            else
                return null;
        }
    }
}
