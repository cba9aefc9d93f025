/*
 * Holds the program's options as a map from option name to string value. Keys are stored
 * upper-cased with the invariant culture, and every lookup uses the DBUtilityOption's command-line
 * name without its equals sign, upper-cased the same way. Initialize merges an optional Java-style
 * properties file first and the remaining arguments after it, so an argument with the same key
 * replaces a file entry. GetDBUtilityAction turns the action value into the enum, treating a
 * missing or empty value as None.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using DBUtility.Exception;
using DBUtility.Resources;
using Kajabity.Tools.Java;
using log4net;

namespace DBUtility
{
    public class DBUtilityOptions
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DBUtilityOptions));

        private const DBUtilityAction DefaultDbUtilityAction = DBUtilityAction.None;

        /// <summary>
        /// A key that is present may map to an empty string, and HasOption still reports it as
        /// present.
        /// </summary>
        private readonly Dictionary<string, string> _options = new Dictionary<string, string>();

        /// <summary>
        /// The options-file option must already be in the map when this runs; otherwise the file
        /// step is skipped.
        /// </summary>
        public void Initialize(IList<string> pExtraOptions)
        {
            ProcessOptionsFile();

            ProcessExtraOptions(pExtraOptions);

            Logger.Debug("DBUtilityOptions.Initialize(): Loaded Options: " + ToString());
        }

        /// <summary>
        /// Enum.Parse ignores case. An unknown name becomes InvalidCommandLineArguments, with a
        /// message naming the value and the option.
        /// </summary>
        public DBUtilityAction GetDBUtilityAction()
        {
            string iActionValue = GetOption(DBUtilityOption.Action);
            Logger.Debug("DBUtilityOptions.DBUtilityAction(): _actionValue: " + iActionValue);

            if (string.IsNullOrEmpty(iActionValue))
            {
                return DefaultDbUtilityAction;
            }

            try
            {
                return (DBUtilityAction)System.Enum.Parse(typeof(DBUtilityAction), iActionValue, true);
            }
            catch (System.Exception e)
            {
                throw new DBUtilityException(
                    DBUtilityErrorType.InvalidCommandLineArguments,
                    string.Format(CultureInfo.CurrentCulture,
                        DBUtilityStrings.InvalidActionErrorMessage,
                        iActionValue,
                        DBUtilityOption.Action.GetCommandLineArgument()),
                    e);
            }
        }

        public bool HasOption(DBUtilityOption pOption)
        {
            var hasOption = _options.ContainsKey(pOption.GetCommandLineArgumentWithoutEquals().ToUpper(CultureInfo.InvariantCulture));
            Logger.Debug("DBUtilityOptions.HasOption(): Has " + pOption + "=" + hasOption);
            return hasOption;
        }

        /// <summary>
        /// Returns null when the option is absent. A null refresh-time value, for example, makes
        /// TryParseExact fail and fall back to the current time.
        /// </summary>
        public string GetOption(DBUtilityOption pOption)
        {
            if (HasOption(pOption))
            {
                return _options[pOption.GetCommandLineArgumentWithoutEquals().ToUpper(CultureInfo.InvariantCulture)];
            }
            return null;
        }

        /// <summary>
        /// Builds the key from the option's command-line name without the equals sign, the same
        /// form HasOption reads.
        /// </summary>
        public void SetOption(DBUtilityOption pOption, string pValue)
        {
            SetOption(pOption.GetCommandLineArgumentWithoutEquals(), pValue);
        }

        public override string ToString()
        {
            System.Text.StringBuilder iBuilder = new System.Text.StringBuilder();
            foreach (KeyValuePair<string, string> iEntry in _options)
            {
                if (iBuilder.Length > 0)
                {
                    iBuilder.Append(", ");
                }
                iBuilder.Append(iEntry.Key);
                iBuilder.Append("=");
                iBuilder.Append(iEntry.Value);
            }
            return iBuilder.ToString();
        }

        /// <summary>
        /// A missing file is a command-line error, and a file that fails to parse is reported with
        /// its path and the parse message. Only ParseException is translated; other read errors
        /// propagate unchanged. Each loaded entry goes through SetOption, so its key is upper-cased
        /// like the others.
        /// </summary>
        private void ProcessOptionsFile()
        {
            if (!HasOption(DBUtilityOption.OptionsFile))
            {
                Logger.Debug("DBUtilityOptions.ProcessOptionsFile(): Options file not specified on command line, skipping processing of options from file.");
                return;
            }

            string iFile = GetOption(DBUtilityOption.OptionsFile);

            FileInfo iFileInfo = new FileInfo(iFile);
            if (!iFileInfo.Exists)
            {
                throw new DBUtilityException(DBUtilityErrorType.InvalidCommandLineArguments,
                    string.Format(CultureInfo.CurrentCulture,
                        DBUtilityStrings.InvalidOptionErrorMessage,
                        DBUtilityOption.OptionsFile.GetCommandLineArgument(),
                            DBUtilityStrings.UnableToReadFileErrorMessage));
            }

            Logger.Debug("DBUtilityOptions.ProcessOptionsFile(): Loading options from file: " + iFile);

            JavaProperties iProperties = new JavaProperties();
            try
            {
                using (FileStream iFileStream = new FileStream(iFile, FileMode.Open, FileAccess.Read))
                {
                    iProperties.Load(iFileStream);
                }
            }
            catch (ParseException e)
            {
                throw new DBUtilityException(DBUtilityErrorType.InvalidCommandLineArguments,
                    string.Format(CultureInfo.CurrentCulture,
                        DBUtilityStrings.FailedToLoadPropertiesErrorMessage,
                        iFile,
                        e.Message),
                    e);
            }

            foreach (System.Collections.DictionaryEntry iEntry in iProperties)
            {
                Logger.Debug("DBUtilityOptions.ProcessOptionsFile(): Incorporating option from file: " + iEntry.Key + "=" + iEntry.Value);
                SetOption((string)iEntry.Key, (string)iEntry.Value);
            }
        }

        /// <summary>
        /// Splits each argument at its first '='. For example, key=a=b stores "a=b" under KEY, key
        /// and key= both store an empty value, and an argument starting with '=' is skipped.
        /// </summary>
        private void ProcessExtraOptions(IEnumerable<string> pExtraOptions)
        {
            foreach (string iArg in pExtraOptions)
            {
                Logger.Debug("DBUtilityOptions.ProcessExtraOptions(): Processing unrecognized argument: " + iArg);

                int iEqualIndex = iArg.IndexOf('=');
                if (iEqualIndex == 0)
                {
                    continue;
                }

                if (iEqualIndex < 0)
                {
                    SetOption(iArg, string.Empty);
                    Logger.Debug("DBUtilityOptions.ProcessExtraOptions(): Setting extra option: " + iArg);
                    continue;
                }

                string iOptionKey = iArg.Substring(0, iEqualIndex);

                if (iEqualIndex == iArg.Length - 1)
                {
                    SetOption(iOptionKey, string.Empty);
                    Logger.Debug("DBUtilityOptions.ProcessExtraOptions(): Setting extra option: " + iOptionKey);
                    continue;
                }

                string iOptionValue = iArg.Substring(iEqualIndex + 1);
                SetOption(iOptionKey, iOptionValue);
                Logger.Debug("DBUtilityOptions.ProcessExtraOptions(): Setting extra option: " + iOptionKey + " to " + iOptionValue);
            }
        }

        /// <summary>
        /// Upper-casing with the invariant culture makes keys match regardless of case and of the
        /// current culture.
        /// </summary>
        private void SetOption(string pOption, string pValue)
        {
            Logger.Debug("DBUtilityOptions.SetOption(): Setting " + pOption + "=" + pValue);
            this._options[pOption.ToUpper(CultureInfo.InvariantCulture)] = pValue;
        }
    }
}
