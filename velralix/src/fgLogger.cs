/*
 * A static holder for logged event strings, exposed through static Log and Save methods.
 */
using System.Collections.Generic;

namespace velralix
{
    public static class fgLogger
    {
        static List<string> _events = new List<string>();
        public static void Log(string evt)
        {}
        public static void Save()
        {}
    };
}
