using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CyleNo.WinApp.BLL.Policy;

namespace CyleNo.WinApp.BLL.Utilities
{
    /// <summary>
    /// Classes a path by its name. Names ending in the configured temporary extension are the
    /// client's own temporaries. The ignore list (Configurations.SystemIgnoreListFileFullPath) holds
    /// one wildcard pattern ('*', '?') a line, matched without case; patterns below a "[temporary]"
    /// line are other programs' temporaries (renaming one onto a name is a save), the others,
    /// also below "[system]", are system-generated names. Blank lines and lines starting with '#'
    /// are skipped.
    /// </summary>
    public static class FilterHelper
    {
        private const string TemporarySection = "[temporary]";

        private const string SystemSection = "[system]";

        private static readonly object _locker = new object();

        private static string _loadedFrom;

        private static List<Tuple<Regex, PatternMatchCategory>> _patterns = new List<Tuple<Regex, PatternMatchCategory>>();

        /// <summary>
        /// Failure means the name matches nothing and is synced.
        /// </summary>
        public static PatternMatchCategory IsMatchIgnoreFilePatterns(string fullPath)
        {
            var name = Path.GetFileName(fullPath);
            var tmpExtension = Configurations.Instance.SystemTmpExtension;
            if (!string.IsNullOrEmpty(tmpExtension) && name.EndsWith(tmpExtension, StringComparison.OrdinalIgnoreCase))
            {
                return PatternMatchCategory.CyleNoTemporary;
            }

            var match = LoadPatterns().FirstOrDefault(x => x.Item1.IsMatch(name));
            return match == null ? PatternMatchCategory.Failure : match.Item2;
        }

        /// <summary>
        /// The list is read again only when the configured path changes; a missing file ignores
        /// nothing.
        /// </summary>
        private static List<Tuple<Regex, PatternMatchCategory>> LoadPatterns()
        {
            var file = Configurations.Instance.SystemIgnoreListFileFullPath;
            lock (_locker)
            {
                if (file != _loadedFrom)
                {
                    var patterns = new List<Tuple<Regex, PatternMatchCategory>>();
                    var category = PatternMatchCategory.SystemGenerated;
                    var lines = file != null && File.Exists(file) ? File.ReadAllLines(file) : new string[0];
                    foreach (var line in lines.Select(x => x.Trim()).Where(x => x.Length > 0 && !x.StartsWith("#")))
                    {
                        if (string.Equals(line, TemporarySection, StringComparison.OrdinalIgnoreCase))
                        {
                            category = PatternMatchCategory.OtherTemporary;
                        }
                        else if (string.Equals(line, SystemSection, StringComparison.OrdinalIgnoreCase))
                        {
                            category = PatternMatchCategory.SystemGenerated;
                        }
                        else
                        {
                            var regex = "^" + Regex.Escape(line).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
                            patterns.Add(Tuple.Create(new Regex(regex, RegexOptions.IgnoreCase), category));
                        }
                    }

                    _patterns = patterns;
                    _loadedFrom = file;
                }

                return _patterns;
            }
        }
    }
}
