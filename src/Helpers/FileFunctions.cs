using System;
using System.Collections.Generic;

namespace DataDownloader.Helpers
{
    /// <summary>
    ///     reads the program's command line
    /// </summary>
    class FileFunctions
    {
        /// <summary>
        ///     for each flag in order, adds the argument that follows it to values (a negative number
        ///     is a value, not a flag); true when any flag was found
        /// </summary>
        public bool RetrieveCommandLineVariables(string[] args, List<string> flags, ref List<string> values)
        {
            bool isAnyFlagFound = false;
            foreach (string flag in flags)
            {
                int index = Array.IndexOf(args, flag);
                if (index < 0)
                {
                    continue;
                }
                isAnyFlagFound = true;
                if (index + 1 < args.Length && !flags.Contains(args[index + 1]))
                {
                    values.Add(args[index + 1]);
                }
            }
            return isAnyFlagFound;
        }
    }
}
