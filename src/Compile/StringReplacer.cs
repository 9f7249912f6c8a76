/**
  * Utility class to perform string substitutions, replacing data
  * from keys stored in strings contained in this extended PreferencesMap
  */
using System;
using System.Collections.Generic;

namespace our_r_er1_make.Compile
{
    public class StringReplacer
    {

        /**
          * Formats and splits a string, replacing all instances of {keys}
          * found in the map with the associated value.
          * The split takes into account quotes.
          * Meant to format the recipes for fields:
          * compiler.[includes|c.flags|cpp.flags|S.flags|elf.flags|c.elf.flags].pattern.
          *
          * @param src the source string
          * @param dict the PreferencesMap containing the mapping
          * @return the split string
          */
        public static String[] formatAndSplit(String src,
            Dictionary<string, string> dict,
            bool recursive)
        {
            String formattedString = src;
            // At most 10 passes. Each pass can expose {keys} brought in by substituted values.
            // Non-recursive callers get exactly one pass.
            for (int i = 0; i < 10; i++)
            {
                formattedString = replaceFromMapping(formattedString, dict);
                if (!recursive)
                    break;
                if (formattedString.Equals(src))
                    break;
            }
            // Opz - cosi accettiamo anche le versioni coi /
            formattedString = formattedString.Replace("\\", "/");

            // Both '"' and '\'' group words. Empty pieces are dropped, so double spaces outside
            // quotes add no arguments.
            return quotedSplit(formattedString, "\"'", false);
        }

        /**
         * Splits a string [by its spaces] taking into account quotes.
         * 
         * @param src the string to split
         * @param quoteChars a string containg the quotes to override the
         * standard separation behaviour (and that will be discarded at the
         * end of the process)
         * @return the resulting (splitted)
         */
        public static String[] quotedSplit(String src, String quoteChars, bool acceptEmptyArguments)
        {
            List<String> result = new List<String>();
            String tmp = null;
            String quoting = null;

            // Splits on single spaces only, so tabs stay inside an argument. Quoted pieces are
            // rejoined with one space each, e.g. a "b c" d gives [a, b c, d].
            String[] arguments = src.Split(new char[] { ' ' });
            foreach (String argument in arguments)
            {
                String cursor = argument;

                if (quoting == null)
                {
                    // Only an argument's first character can open a quote; a quote in the middle
                    // is kept as text.
                    String quote = (cursor.Length > 0) ? cursor.Substring(0, 1) : null;
                    if (quote == null || !quoteChars.Contains(quote))
                    {
                        if (cursor.Trim().Length != 0 | acceptEmptyArguments)
                        {
                            result.Add(cursor);
                        }
                        continue;
                    }
                    quoting = quote;
                    cursor = cursor.Substring(1);
                    tmp = "";
                }
                // The quote closes on the first piece ending with the opening character, which is
                // then dropped.
                if (!cursor.EndsWith(quoting))
                {
                    tmp += cursor + " ";
                }
                else
                {
                    tmp += cursor.Substring(0, cursor.Length - 1);
                    if (tmp.Trim().Length != 0 | acceptEmptyArguments)
                    {
                        result.Add(tmp);
                    }
                    quoting = null;
                }
            }

            // An unclosed quote at the end of the input throws instead of returning a partial
            // argument.
            if (quoting != null)
                throw new System.Exception("Invalid quoting: no closing [" + quoting + "] char found.");

            return result.ToArray();
        }

        /**
         * Replaces the {keys} in the string with values using the
         * PreferencesMap passed as second argument. The keys delimiter
         * are the default ones: curly brackets.
         *
         * @param src the source string
         * @param map the PreferencesMap containing the mapping
         * @return the string with the replacements made
         */
        public static String replaceFromMapping(String src, Dictionary<string, string> map)
        {
            return replaceFromMapping(src, map, "{", "}");
        }

        /**
         * Replaces the {keys} in the string with values using the
         * PreferencesMap passed as second argument.  This version
         * allows specifyng also the delimiters.
         *
         * @param src the source string
         * @param map the PreferencesMap containing the mapping
         * @param leftDelimiter the left (opening) delimiter of the key
         * @param rightDelimiter the right (closing) delimiter of the key
         * @return the string with the replacements made
         */
        public static String replaceFromMapping(String s, Dictionary<string, string> map, String leftDelimiter, String rightDelimiter)
        {
            // Keys are replaced in the dictionary's order. A value holding a {key} that was
            // already processed stays unresolved until another pass.
            Dictionary<string, string>.KeyCollection keys = map.Keys;
            String text = s;
            foreach (String key in keys)
            {
                String match = leftDelimiter + key + rightDelimiter;

                text=text.Replace(match, map[key]);
            }
            return text;
        }
    }
}
