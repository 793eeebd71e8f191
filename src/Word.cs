/*
 * Holds one dictionary word with lists of byte offsets into four definition files, one list per
 * part of speech. The word list fills those lists through AddDefinition. GetDefinition later seeks
 * each offset in the adjective, adverb, noun and verb data files, in that order, to build readable
 * definition lines. The part-of-speech flags only report whether a list holds any offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Puzzwords
{
    public class Word
    {
        public enum DefType { Adj, Adv, Noun, Verb }

        public String text;
        /// <summary>
        /// Byte offsets of this word's definitions in the matching data file, kept in the order
        /// they were added.
        /// </summary>
        public List<Int32> def_adj;
        public List<Int32> def_adv;
        public List<Int32> def_noun;
        public List<Int32> def_verb;

        public bool isAdj { get { if (def_adj.Count > 0) { return true; } else { return false; } } }
        public bool isVerb { get { if (def_verb.Count > 0) { return true; } else { return false; } } }
        public bool isNoun { get { if (def_noun.Count > 0) { return true; } else { return false; } } }
        public bool isAdv { get { if (def_adv.Count > 0) { return true; } else { return false; } } }

        public Word(String word)
        {
            text = word;

            def_adj = new List<Int32>();
            def_adv = new List<Int32>();
            def_noun = new List<Int32>();
            def_verb = new List<Int32>();
        }
        public void AddDefinition(DefType defType, Int32 address)
        {
            switch (defType)
            {
                case DefType.Adj: def_adj.Add(address); break;
                case DefType.Adv: def_adv.Add(address); break;
                case DefType.Noun: def_noun.Add(address); break;
                case DefType.Verb: def_verb.Add(address); break;
                default: break;
            }
        }

        /// <summary>
        /// Produces one line per stored offset. The first line of each part of speech is prefixed
        /// with its name, such as "noun : ", and later ones with their position, such as "2 : ". A
        /// word with no offsets yields an empty array.
        /// </summary>
        public void GetDefinition(out string[] defnArray)
        {
            List<String> defns = new List<String>();
            String[] files = { "Content/dict/data.adj", "Content/dict/data.adv", "Content/dict/data.noun", "Content/dict/data.verb" };
            Char[] buffWord = { ' ', '\n' };
            String file = "";

            for (int fileIndex = 0; fileIndex < 4; fileIndex++)
            {
                Int32[] addresses = null;
                file = files[fileIndex];
                string speech = file.Replace("Content/dict/data.", "");
                switch (fileIndex)
                {
                    case 0:
                        if (def_adj.Count > 0)
                        {
                            addresses = def_adj.ToArray();
                        }
                        break;
                    case 1:
                        if (def_adv.Count > 0)
                        {
                            addresses = def_adv.ToArray();
                        }
                        break;
                    case 2:
                        if (def_noun.Count > 0)
                        {
                            addresses = def_noun.ToArray();
                        }
                        break;
                    case 3:
                        if (def_verb.Count > 0)
                        {
                            addresses = def_verb.ToArray();
                        }
                        break;
                    default: break;
                }


                if (addresses != null)
                {
                    System.IO.StreamReader reader = new System.IO.StreamReader(file);
                    try
                    {
                        System.IO.FileStream streams = new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        for (int i = 0; i < addresses.Length; i++)
                        {
                            // Each offset must point at the start of a record. Bytes are read one
                            // at a time as characters up to and including the next newline, so
                            // every record must end with a newline.
                            streams.Seek(Convert.ToInt64(addresses[i]), System.IO.SeekOrigin.Begin);
                            String res = "";
                            Char tmp = Convert.ToChar(streams.ReadByte());
                            res += tmp;
                            while (tmp != '\n')
                            {
                                tmp = Convert.ToChar(streams.ReadByte());
                                res += tmp;
                            }

                            // Keeps only the text after the first "| " separator, then trims
                            // spaces and newlines from both ends.
                            res = res.Substring(res.IndexOf("| ") + 2);
                            res = res.Trim(buffWord);
                            if (i == 0)
                            {
                                defns.Add(speech + " : " + res);
                            }
                            else
                            {
                                // Numbering restarts with each part of speech, so a noun's second
                                // definition shows as "2 : " even after adjective lines.
                                defns.Add(i + 1 + " : " + res);
                            }
                        }
                        reader.Close();
                        streams.Close();
                    }
                    finally
                    {
                        if (reader != null)
                            reader.Dispose();
                    }
                }
            }
            defnArray = defns.ToArray();
        }
    }
}
