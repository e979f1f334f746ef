using System;
using System.Text;
using System.Text.RegularExpressions;

namespace dortelor.tech {
    /// <summary>
    /// This class was made to avoid garbage collection (causing lag spikes) with string manipulation.
    /// 
    /// Throughout the game that StringBuilder class was used to buile strings without garbage collection.
    /// </summary>
    public static class StaticStringBuilder { 
        
        private static StringBuilder _instance = new StringBuilder();

        public static StringBuilder Init() {
            // Clearing Length keeps the capacity, so the buffer is reused without reallocating;
            // any builder returned earlier is emptied too.
            _instance.Length = 0;
            return _instance;
        }

    }

    /// <summary>
    /// This class was made to avoid garbade collection with regex replacements.
    /// 
    /// Static string builder was not used due to library has to allocate memory itself.
    /// </summary>
    public static class StringManipulation {

        public static string SkipInsertion(string originalString, uint skip, string insertion){
            // Inserts after every full run of skip characters except at the end; for "abcdef" with
            // skip 2 and "-" this gives "ab-cd-ef". "." skips newlines, and a skip of 0 matches
            // empty runs.
            return Regex.Replace(originalString, "(.{" + skip.ToString() + "})(?!$)", "$0" + insertion);
        }

    }

}
