// Stand-in for the installer's common tools library (HP.CommonTools.CSI), which is not here:
// logging, localized strings, install data, the UI language and the user errors that the
// install engines use.
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace HP.CommonTools.CSI
{
    public enum LogCat { PDUSWInstallEngine }

    public interface ILogger
    {
        void LogInfo(string message, LogCat category);
        void LogWarning(string message, LogCat category);
        void LogError(string message, LogCat category);
    }

    /// <summary>
    /// Writes one line a call: level, category and message.
    /// </summary>
    public class Logger : ILogger
    {
        readonly TextWriter m_writer;

        public Logger(TextWriter writer)
        {
            m_writer = writer;
        }

        public void LogInfo(string message, LogCat category)
        {
            Write("INFO", message, category);
        }

        public void LogWarning(string message, LogCat category)
        {
            Write("WARNING", message, category);
        }

        public void LogError(string message, LogCat category)
        {
            Write("ERROR", message, category);
        }

        private void Write(string level, string message, LogCat category)
        {
            m_writer.WriteLine(level + " [" + category + "] " + message);
        }
    }

    public interface IStringLookup
    {
        string GetString(string id);
    }

    /// <summary>
    /// Looks up localized strings by id; null for an unknown or null id.
    /// </summary>
    public class StringLookup : IStringLookup
    {
        readonly IDictionary<string, string> m_strings;

        public StringLookup(IDictionary<string, string> strings)
        {
            m_strings = strings;
        }

        public string GetString(string id)
        {
            string value;
            return id != null && m_strings.TryGetValue(id, out value) ? value : null;
        }
    }

    public interface IInstallData
    {
        string InstallDataArguments { get; }
    }

    public class InstallData : IInstallData
    {
        public string InstallDataArguments { get; set; }
    }

    public interface ILocalizationInfo
    {
        List<int> SupportedLanguages { get; set; }
        int LCID { get; }
    }

    /// <summary>
    /// The language to install in: the UI culture's when it is supported, else the first
    /// supported language.
    /// </summary>
    public class LocalizationInfo : ILocalizationInfo
    {
        public List<int> SupportedLanguages { get; set; }

        public int LCID
        {
            get
            {
                int current = CultureInfo.CurrentUICulture.LCID;
                if (SupportedLanguages == null || SupportedLanguages.Count == 0 || SupportedLanguages.Contains(current))
                {
                    return current;
                }
                return SupportedLanguages[0];
            }
        }
    }

    public enum UserError { ErrorReboot }

    public interface IUserErrors
    {
        void SetError(UserError error, string stringId);
    }

    /// <summary>
    /// Keeps each error with the id of the string that the caller shows for it.
    /// </summary>
    public class UserErrors : IUserErrors
    {
        public Dictionary<UserError, string> Errors { get; } = new Dictionary<UserError, string>();

        public void SetError(UserError error, string stringId)
        {
            Errors[error] = stringId;
        }
    }

    public static class ObjectExtensions
    {
        public static bool IsNull(this object value)
        {
            return value == null;
        }
    }
}
