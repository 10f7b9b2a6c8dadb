using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Logging
{
    /// <summary>
    /// A set of named loggers handed around together (a vault's sync, index, problem, filesystem
    /// and application logs); a part fetches the one it writes to by name or by tag pattern.
    /// </summary>
    public class LogGroup
    {
        private readonly List<ILog> logs;

        public LogGroup(IEnumerable<ILog> logs)
        {
            this.logs = logs?.Where(l => l != null).ToList() ?? new List<ILog>();
        }

        public LogGroup(params ILog[] logs) : this((IEnumerable<ILog>)logs) { }

        public IEnumerable<ILog> Logs => logs;

        /// <summary>
        /// The log of that name; a name that matches none is taken as a tag pattern
        /// (see GetLogFromRegex). Null when nothing matches.
        /// </summary>
        public ILog GetLog(string name)
        {
            return logs.FirstOrDefault(l => l.Name == name) ?? GetLogFromRegex(name);
        }

        /// <summary>
        /// The first log whose name matches the pattern, or null.
        /// </summary>
        public ILog GetLogFromRegex(string tag)
        {
            if (string.IsNullOrEmpty(tag)) return null;
            try
            {
                var regex = new Regex(tag);
                return logs.FirstOrDefault(l => l.Name != null && regex.IsMatch(l.Name));
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
