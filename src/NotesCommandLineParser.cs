/*
 * Parses command-line arguments shaped like -key, /key, -key:value or /key=value into
 * NotesCommandLineArg objects, and NotesCommandLineParser collects them under a lowercase key for
 * case-insensitive lookup. NotesCommandLineArg.TryParse accepts any well-formed argument, while
 * TryMatch keeps only those whose key is in a set of lowercase keys built by CreateKeys. The
 * parser's Parse or Match replaces its stored results on each call with a non-empty array, and the
 * indexer or TryGetArgument reads them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// Represents one parsed argument: Argument keeps the name as given, Key is its lowercase form
    /// used for lookup, and Value is the text after the first separator, or null when there is
    /// none.
    /// </summary>
    public class NotesCommandLineArg
    {
        internal const string FirstChars = "-/";
        internal const char CharSeparator = ':';
        internal char[] DefaultSeparators = new char[] { ':', '=' };

        private string m_key;

        public string Key
        {
            get
            {
                return m_key;
            }
        }

        private string m_argument;

        public string Argument
        {
            get
            {
                return m_argument;
            }
            set
            {
                // Setting a null or empty Argument also clears Key, so IsValid turns false, while
                // Value is left unchanged.
                if (string.IsNullOrEmpty(value))
                {
                    m_argument = null;
                    m_key = null;
                    return;
                }
                m_argument = value;
                m_key = m_argument.ToLower();
            }
        }

        private string m_value;

        public string Value
        {
            get
            {
                return m_value;
            }
            set
            {
                m_value = value;
            }
        }

        public NotesCommandLineArg(string arg, string val)
        {
            // An empty arg leaves every field null, so the object reports IsValid false and val is
            // ignored.
            if (string.IsNullOrEmpty(arg))
            {
                return;
            }
            m_key = arg.ToLower();
            m_argument = arg;
            m_value = val;
        }

        public NotesCommandLineArg()
        {
        }

        public void Clear()
        {
            m_key = null;
            m_argument = null;
            m_value = null;
        }

        public bool IsValid()
        {
            if (string.IsNullOrEmpty(m_key))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// "-Port:80" and "/port=80" both give Key "port" and Value "80", with Argument keeping its
        /// case. "-x:a=b" keeps only "a" as Value, because just the first two split parts are used,
        /// and "-x:" gives Value "". A bare "-" or "/" and "-:v" are rejected.
        /// </summary>
        public bool TryParse(string sArg)
        {
            if (string.IsNullOrEmpty(sArg))
            {
                return false;
            }
            char charAt;
            int length = sArg.Length;
            if (1 == sArg.Length)
            {
                charAt = sArg[0];
                if (FirstChars.Contains(charAt))
                {
                    return false;
                }
                Argument = sArg;
                return true;
            }

            // Text without a leading '-' or '/' is taken whole with its separators, so "a:b"
            // becomes Argument "a:b" with no Value, whereas TryMatch splits such text.
            charAt = sArg[0];
            if (!FirstChars.Contains(charAt))
            {
                Argument = sArg;
                return true;
            }
            // Only one prefix character is removed, so "--x" yields Argument "-x".
            string str = sArg.Substring(1);
            if (str.IndexOfAny(DefaultSeparators) < 0)
            {
                Argument = str;
                return true;
            }

            string[] splitArgs = str.Split(DefaultSeparators);
            if (splitArgs == null)
            {
                return false;
            }
            length = splitArgs.Length;
            if (length < 1)
            {
                return false;
            }
            if (string.IsNullOrEmpty(splitArgs[0]))
            {
                return false;
            }
            Argument = splitArgs[0];
            if (length < 2)
            {
                return true;
            }
            Value = splitArgs[1];
            return true;
        }

        /// <summary>
        /// Returns null rather than a partly filled object when TryParse rejects the text.
        /// </summary>
        public static NotesCommandLineArg Parse(string sArg)
        {
            NotesCommandLineArg parsed = new NotesCommandLineArg();
            if (parsed.TryParse(sArg))
            {
                return parsed;
            }
            return null;
        }

        /// <summary>
        /// Unlike TryParse, this rejects single-character input and also splits unprefixed text, so
        /// "port=80" matches key "port". predefinedArgs must hold lowercase keys, as CreateKeys
        /// builds them, because the key is lowercased before lookup. Argument and Value change only
        /// on a match, and Value becomes null when no separator is present.
        /// </summary>
        public bool TryMatch(HashSet<string> predefinedArgs, string sArg)
        {
            if (string.IsNullOrEmpty(sArg))
            {
                return false;
            }

            if (predefinedArgs == null)
            {
                return false;
            }

            int length = sArg.Length;
            if (length < 2)
            {
                return false;
            }

            char c;
            string part1, key;
            string part2 = null;
            c = sArg[0];

            if (!FirstChars.Contains(c))
            {
                part1 = sArg;
            }
            else
            {
                part1 = sArg.Substring(1);
            }
            if (part1.IndexOfAny(DefaultSeparators) < 0)
            {
                key = part1.ToLower();
            }
            else
            {
                // Splits on ':' or '=' into a name and a value and drops any later parts, so
                // "-x=1:2" gives Value "1".
                string[] splitArgs = part1.Split(DefaultSeparators);
                if (splitArgs == null)
                {
                    return false;
                }
                length = splitArgs.Length;
                if (length < 1)
                {
                    return false;
                }
                if (string.IsNullOrEmpty(splitArgs[0]))
                {
                    return false;
                }
                part1 = splitArgs[0];
                key = part1.ToLower();
                if (length > 1)
                {
                    part2 = splitArgs[1];
                }
            }
            if (!predefinedArgs.Contains(key))
            {
                return false;
            }
            Argument = part1;
            Value = part2;
            return true;
        }

        /// <summary>
        /// Returns null for a malformed argument or one whose key is not predefined.
        /// </summary>
        public static NotesCommandLineArg Match(HashSet<string> predefinedKeys, string sArg)
        {
            NotesCommandLineArg parsed = new NotesCommandLineArg();
            if (parsed.TryMatch(predefinedKeys, sArg))
            {
                return parsed;
            }
            return null;
        }
    }

    /// <summary>
    /// Holds the results of the last Parse or Match call keyed by lowercase key. Lookups lowercase
    /// the requested name, so this["PORT"] finds "-port:80".
    /// </summary>
    public class NotesCommandLineParser
    {
        private Dictionary<string, NotesCommandLineArg> m_commandLineArgs = new Dictionary<string, NotesCommandLineArg>();

        private HashSet<string> m_predefinedKeys;

        public NotesCommandLineParser()
        {
        }

        /// <summary>
        /// A null predefinedArg leaves m_predefinedKeys null, so Match finds nothing until
        /// PredefinedKeys is set.
        /// </summary>
        public NotesCommandLineParser(string predefinedArg)
        {
            if (predefinedArg != null)
            {
                string[] predef = new string[] {
                    predefinedArg };
                m_predefinedKeys = CreateKeys(predef);
            }
        }

        public NotesCommandLineParser(string[] predefinedArgs)
        {
            m_predefinedKeys = CreateKeys(predefinedArgs);
        }

        /// <summary>
        /// Returns null for an unknown or empty name instead of throwing.
        /// </summary>
        public NotesCommandLineArg this[string sArg]
        {
            get
            {
                NotesCommandLineArg cmdArg;
                if (TryGetArgument(sArg, out cmdArg))
                {
                    return cmdArg;
                }
                return null;
            }
        }

        public bool TryGetArgument(string sArg, out NotesCommandLineArg parsedArg)
        {
            parsedArg = null;
            if (string.IsNullOrEmpty(sArg))
            {
                return false;
            }
            if (m_commandLineArgs == null)
            {
                return false;
            }
            string key = sArg.ToLower();
            if (m_commandLineArgs.TryGetValue(key, out parsedArg))
            {
                return true;
            }
            return false;
        }

        public HashSet<string> PredefinedKeys
        {
            get
            {
                return m_predefinedKeys;
            }
            set
            {
                m_predefinedKeys = value;
            }
        }

        /// <summary>
        /// Lowercases each non-empty entry and drops null or empty ones, and entries that differ
        /// only in case collapse, so {"Port", "PORT"} gives one key "port". A null or empty array
        /// yields an empty set, never null.
        /// </summary>
        public static HashSet<string> CreateKeys(string[] predefinedArgs)
        {
            HashSet<string> predefKeys = new HashSet<string>();
            if (predefinedArgs == null)
            {
                return predefKeys;
            }
            if (predefinedArgs.Count() < 1)
            {
                return predefKeys;
            }
            foreach (string sArg in predefinedArgs)
            {
                if (!string.IsNullOrEmpty(sArg))
                {
                    try
                    {
                        predefKeys.Add(sArg.ToLower());
                    }
                    catch
                    {
                    }
                }
            }
            return predefKeys;
        }

        /// <summary>
        /// Accepts every well-formed argument; use Match to keep only predefined keys. Each call
        /// with a non-empty array replaces all earlier results.
        /// </summary>
        public void Parse(string[] args)
        {
            parseCommandLineArgs(args);
        }

        /// <summary>
        /// Keeps only arguments whose key is in PredefinedKeys, so the keys must be set before
        /// calling.
        /// </summary>
        public void Match(string[] args)
        {
            matchCommandLineArgs(args);
        }

        private void parseCommandLineArgs(string[] args)
        {
            // Null or empty args return early and keep the previous results. Of a repeated key
            // such as "-a -A" the last one counts.
            Dictionary<string, NotesCommandLineArg> tmpCmdArgs = new Dictionary<string, NotesCommandLineArg>();
            if (args == null)
            {
                return;
            }
            if (args.Length < 1)
            {
                return;
            }
            foreach (string sArg in args)
            {
                if (!string.IsNullOrEmpty(sArg))
                {
                    NotesCommandLineArg parsed = parseArg(sArg);
                    if (parsed != null)
                    {
                        tmpCmdArgs[parsed.Key] = parsed;
                    }
                }
            }
            // The new dictionary replaces the old one only after the loop, so lookups never see a
            // half-filled set.
            m_commandLineArgs = tmpCmdArgs;
        }

        private void matchCommandLineArgs(string[] args)
        {
            // Same as parseCommandLineArgs but only predefined keys survive. With no predefined
            // keys, nothing matches; of a repeated key the last one counts.
            Dictionary<string, NotesCommandLineArg> tmpCmdArgs = new Dictionary<string, NotesCommandLineArg>();
            if (args == null)
            {
                return;
            }
            if (args.Length < 1)
            {
                return;
            }
            foreach (string sArg in args)
            {
                if (!string.IsNullOrEmpty(sArg))
                {
                    NotesCommandLineArg matched = matchArg(sArg);
                    if (matched != null)
                    {
                        tmpCmdArgs[matched.Key] = matched;
                    }
                }
            }
            m_commandLineArgs = tmpCmdArgs;
        }

        private NotesCommandLineArg parseArg(string sArg)
        {
            return NotesCommandLineArg.Parse(sArg);
        }

        /// <summary>
        /// m_predefinedKeys may be null, in which case TryMatch rejects every argument.
        /// </summary>
        private NotesCommandLineArg matchArg(string sArg)
        {
            return NotesCommandLineArg.Match(m_predefinedKeys, sArg);
        }
    }
}
