/*
 * Loads the shared list of three- to five-letter words in upper case, answers whether a word or an
 * inflected form of it is present, and attaches definition offsets read from four index files.
 * Lookup is a binary search over the list in file order, so the word file must be sorted in the
 * order string CompareTo uses. With suffixes allowed, a miss is retried by stripping common
 * endings to find base words. Each base's inflections are then rebuilt by its parts of speech, and
 * the word is accepted if it is among them. SetDefinitions must run after loading, and the
 * inflection rules only work once definitions are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Puzzwords
{
    public class WordList : List<Word>
    {
        private static WordList instance;
        private static String[] files = { "Content/dict/index.adj", "Content/dict/index.adv", "Content/dict/index.noun", "Content/dict/index.verb" };

        /// <summary>
        /// Created on first access, which reads the whole word file; later calls return the same
        /// list.
        /// </summary>
        public static WordList Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new WordList();
                }
                return instance;
            }
        }

        private WordList()
        {
            String line;
            System.IO.StreamReader file = new System.IO.StreamReader("Content/dict/word.list");
            try
            {
                while ((line = file.ReadLine()) != null)
                {
                    // Only lines of 3 to 5 characters are kept; shorter or longer lines are
                    // skipped without error.
                    if (line.Length > 2 && line.Length < 6)
                        this.Add(new Word(line.ToUpper()));
                }
            }
            finally
            {
                if (file != null)
                    file.Dispose();
            }
        }

        public static bool WordExist(String word, bool allowSuffix)
        {
            if (WordIndex(word, allowSuffix) != -1)
            {
                return true;
            }
            return false;
        }

        public static Int32 WordIndex(String word, bool allowSuffix)
        {
            // Expects a non-empty list, since the first read at count / 2 truncated happens before
            // any comparison.
            Int32 count = Instance.Count;
            String tmpWord;
            // Starts in the middle with a step of half the count; for 1000 words pos and distance
            // both start at 500, and for 1001 at 500.5, so the steps can still reach the last word.
            float pos = count / 2f;
            float distance = count / 2f;
            do
            {
                tmpWord = Instance[(Int32)pos].text;
                if (tmpWord == word)
                {
                    return (Int32)pos;
                }
                else
                {
                    // Each miss halves the step and multiplies it by the CompareTo result, which
                    // sets the direction. With 8 words and CompareTo returning 1, a match at index
                    // 7 is reached as pos goes 4, 6, 7.
                    distance = Math.Abs(distance / 2);
                    distance *= word.CompareTo(tmpWord);
                    // Once the step no longer changes the whole index, the search is exhausted.
                    // Without suffixes that is a miss; with suffixes it falls through to the
                    // inflection check.
                    if ((Int32)(pos + distance) != (Int32)pos)
                    { pos += distance; }
                    else
                    {
                        if (allowSuffix)
                        { break; }
                        else { return -1; }
                    }
                }
            } while (distance != 0);

            if (allowSuffix)
            {
                Int32 returnValue = -1;

                // For BOXES, stripping gives BOXE and BOX, and those found in the list become
                // bases. If BOX is a noun its rebuilt forms include BOXES, so the index of BOX is
                // returned.
                Int32[] realWords = StripSuffix(word);
                String[] checkWords = GetSuffixes(realWords);

                foreach (String chWord in checkWords)
                {
                    if (word == chWord)
                    {
                        if (realWords.Length > 0)
                        {
                            // The index returned is that of the base the matching form was built
                            // from.
                            returnValue = realWords.First(r => GetSuffixes(new Int32[] { r }).Contains(word));
                            break;
                        }
                    }
                }

                return returnValue;
            }
            else
            {
                return -1;
            }

        }

        /// <summary>
        /// Lowercases the word, applies every matching ending rule in the table below, and returns
        /// the list indexes of the resulting bases that exist exactly. The same base can appear
        /// more than once when several rules yield it.
        /// </summary>
        public static Int32[] StripSuffix(String word)
        {
            List<String> stripped = new List<String>();
            List<Int32> wordIndexes = new List<Int32>();
            word = word.ToLower();
            for (int i = 0; i < 20; i++)
            {
                String sufType = "";
                String rplStr = "";
                switch (i)
                {
                    // Rows share their numbering with GetSuffixes: 0 to 7 are noun plurals, 8 to
                    // 15 verb forms, and 16 to 19 adjective comparisons.
                    case 0: sufType = "s"; rplStr = ""; break;
                    case 1: sufType = "ses"; rplStr = "s"; break;
                    case 2: sufType = "xes"; rplStr = "x"; break;
                    case 3: sufType = "zes"; rplStr = "z"; break;
                    case 4: sufType = "ches"; rplStr = "ch"; break;
                    case 5: sufType = "shes"; rplStr = "sh"; break;
                    case 6: sufType = "men"; rplStr = "man"; break;
                    case 7: sufType = "ies"; rplStr = "y"; break;

                    case 8: sufType = "s"; rplStr = ""; break;
                    case 9: sufType = "ies"; rplStr = "y"; break;
                    case 10: sufType = "es"; rplStr = "e"; break;
                    case 11: sufType = "es"; rplStr = ""; break;
                    case 12: sufType = "ed"; rplStr = "e"; break;
                    case 13: sufType = "ed"; rplStr = ""; break;
                    case 14: sufType = "ing"; rplStr = "e"; break;
                    case 15: sufType = "ing"; rplStr = ""; break;

                    case 16: sufType = "er"; rplStr = ""; break;
                    case 17: sufType = "est"; rplStr = ""; break;
                    case 18: sufType = "er"; rplStr = "e"; break;
                    case 19: sufType = "est"; rplStr = "e"; break;
                    default: break;
                }

                // Every matching rule adds a candidate, so CITIES yields CITIE, CITY and CITI,
                // some of them more than once; only candidates that exist in the list survive.
                if (word.EndsWith(sufType))
                {
                    stripped.Add((word.Substring(0, word.Length - sufType.Length) + rplStr).ToUpper());
                }
            }

            foreach (string s in stripped)
            {
                // Bases are looked up with suffixes off, so only one level of ending is undone.
                Int32 wordIndex = WordIndex(s, false);
                if (wordIndex != -1)
                {
                    wordIndexes.Add(wordIndex);
                }
            }

            return wordIndexes.ToArray();
        }

        /// <summary>
        /// True for a word that ends in a vowel and Y, such as KEY, which takes a plain S.
        /// </summary>
        private static bool EndsWithVowelY(String word)
        {
            // Expects at least two letters when the word ends in Y; list words have three to five.
            return word.EndsWith("Y") && "AEIOU".IndexOf(word[word.Length - 2]) != -1;
        }

        /// <summary>
        /// For each base index, emits the inflected forms its parts of speech allow, in upper case.
        /// The indexes must refer to the loaded list, which is read through the field directly, so
        /// Instance must already have been created.
        /// </summary>
        public static String[] GetSuffixes(Int32[] realWords)
        {
            List<String> words = new List<String>();

            for (int x = 0; x < realWords.Length; x++)
            {
                Word w = instance[realWords[x]];
                for (int i = 0; i < 20; i++)
                {
                    String sufType = "";
                    String rplStr = "";
                    switch (i)
                    {
                        //NOUNS
                        case 0: if (w.isNoun) { if (w.text.EndsWith("S") || w.text.EndsWith("X") || w.text.EndsWith("Z") || w.text.EndsWith("CH") || w.text.EndsWith("SH") || w.text.EndsWith("MAN") || (w.text.EndsWith("Y") && !EndsWithVowelY(w.text))) { break; } else { sufType = "s"; rplStr = ""; break; } } else { break; }
                        // Case 0 above gives a plain S except after S, X, Z, CH, SH, MAN, or a
                        // consonant and Y, which the following cases cover: KEY gives KEYS, CITY
                        // gives CITIES through case 7, and BOX gives BOXES through case 2.
                        case 1: if (w.isNoun) { sufType = "ses"; rplStr = "s"; break; } else { break; }
                        case 2: if (w.isNoun) { sufType = "xes"; rplStr = "x"; break; } else { break; }
                        case 3: if (w.isNoun) { sufType = "zes"; rplStr = "z"; break; } else { break; }
                        case 4: if (w.isNoun) { sufType = "ches"; rplStr = "ch"; break; } else { break; }
                        case 5: if (w.isNoun) { sufType = "shes"; rplStr = "sh"; break; } else { break; }
                        case 6: if (w.isNoun) { sufType = "men"; rplStr = "man"; break; } else { break; }
                        case 7: if (w.isNoun && !EndsWithVowelY(w.text)) { sufType = "ies"; rplStr = "y"; break; } else { break; }

                        //VERBS
                        case 8: if (w.isVerb) { if ((w.text.EndsWith("Y") && !EndsWithVowelY(w.text)) || w.text.EndsWith("E") || w.text.EndsWith("X") || w.text.EndsWith("S")) { break; } else { sufType = "s"; rplStr = ""; break; } } else { break; }
                        // For verbs, a plain S is withheld after E, X, S, or a consonant and Y. A
                        // final E is replaced for ES, ED and ING, so BAKE gives BAKES, BAKED and
                        // BAKING, while JUMP takes JUMPS, JUMPED and JUMPING directly.
                        case 9: if (w.isVerb && !EndsWithVowelY(w.text)) { sufType = "ies"; rplStr = "y"; break; } else { break; }
                        case 10: if (w.isVerb) { sufType = "es"; rplStr = "e"; break; } else { break; }
                        // Verbs ending in S, X, Z, CH, SH or O add ES outright, so FIX gives
                        // FIXES.
                        case 11: if (w.isVerb) { if (w.text.EndsWith("S") || w.text.EndsWith("X") || w.text.EndsWith("Z") || w.text.EndsWith("CH") || w.text.EndsWith("SH") || w.text.EndsWith("O")) { sufType = "es"; rplStr = ""; break; } else { break; } } else { break; }
                        case 12: if (w.isVerb) { sufType = "ed"; rplStr = "e"; break; } else { break; }
                        case 13: if (w.isVerb) { if (w.text.EndsWith("E")) { break; } else { sufType = "ed"; rplStr = ""; break; } } else { break; }
                        case 14: if (w.isVerb) { sufType = "ing"; rplStr = "e"; break; } else { break; }
                        case 15: if (w.isVerb) { if (w.text.EndsWith("E")) { break; } else { sufType = "ing"; rplStr = ""; break; } } else { break; }

                        //ADJECTIVES
                        case 16: if (w.isAdj) { if (w.text.EndsWith("E")) { break; } else { sufType = "er"; rplStr = ""; break; } } else { break; }
                        // Adjectives not ending in E take ER and EST, as FAST gives FASTER and
                        // FASTEST; those ending in E swap it through cases 18 and 19, as NICE
                        // gives NICER and NICEST.
                        case 17: if (w.isAdj) { if (w.text.EndsWith("E")) { break; } else { sufType = "est"; rplStr = ""; break; } } else { break; }
                        case 18: if (w.isAdj) { sufType = "er"; rplStr = "e"; break; } else { break; }
                        case 19: if (w.isAdj) { sufType = "est"; rplStr = "e"; break; } else { break; }
                        default: break;
                    }

                    sufType = sufType.ToUpper();
                    rplStr = rplStr.ToUpper();

                    if (sufType != "")
                    {
                        // A replacement rule applies only when the base ends with the text being
                        // replaced, while an empty replacement always appends, so case 1 adds
                        // nothing for a noun not ending in S.
                        if (w.text.EndsWith(rplStr) || rplStr == "")
                        {
                            if(rplStr != "")
                            {
                                words.Add((w.text.Substring(0, w.text.Length - rplStr.Length) + sufType).ToUpper());
                            }
                            else
                            {
                                words.Add((w.text + sufType).ToUpper());
                            }
                        }
                    }

                }
            }

            return words.ToArray();
        }

        /// <summary>
        /// Reads the adjective, adverb, noun and verb index files in that order. For each wanted
        /// entry found in the word list, it adds the entry's offsets as definitions of the matching
        /// part of speech. Calling it twice adds every offset again.
        /// </summary>
        public void SetDefinitions()
        {
            //ALSO ADD DEFINITIONS TO WORDS WITH DEF... YOU'LL NEED TO HAVE LOADED THE WORDS IN FIRST
            String line;
            string[] files = { "Content/dict/index.adj", "Content/dict/index.adv", "Content/dict/index.noun", "Content/dict/index.verb" };
            Int32 type = 0, wordIndex;
            for (type = 0; type < 4; type++)
            {
                String file = files[type];
                System.IO.StreamReader buffFile = new System.IO.StreamReader(file);
                try
                {
                    while ((line = buffFile.ReadLine()) != null)
                    {
                        Char[] buffChar = { ' ' };
                        line.IndexOf(" ");
                        String[] items = line.Split(buffChar);
                        String word = items[0];

                        // Skips entries that are blank, indented, start with a digit, contain - or
                        // _, or are longer than five letters, which the list cannot hold.
                        if (word == "" || line.StartsWith(" ") || Char.IsDigit(line[0]) || word.IndexOf('-') != -1 || word.IndexOf('_') != -1 || word.Length > 5)
                        {
                            //These are not wanted
                            continue;
                        }
                        else
                        {
                            Int32 count = items.Length;
                            Int32 h;
                            Int32 s = 0;
                            // Offsets start at the first token exactly eight characters long, and
                            // every later non-empty token is read as one; an entry whose word is
                            // not in the list is skipped.
                            for (h = 0; h < count; h++)
                            {
                                if (items[h].Length == 8)
                                {
                                    s = h;
                                    break;
                                }
                            }
                            Int32 normalArraySize = (items.Length) - s;
                            wordIndex = WordIndex(word.ToUpper(), false);
                            if (wordIndex != -1)
                            {
                                for (Int32 g = 0; g < normalArraySize; g++)
                                {
                                    if (items[s + g] != "")
                                    {
                                        // The loop position doubles as the part of speech, so the
                                        // file order must match Adj, Adv, Noun, Verb in
                                        // Word.DefType.
                                        instance[wordIndex].AddDefinition((Word.DefType)type, Convert.ToInt32(items[s + g]));
                                    }
                                }
                            }

                        }
                    }
                    buffFile.Close();
                }
                finally
                {
                    if (buffFile != null)
                        buffFile.Dispose();
                }
            }
        }
    }
}
