/*
 * Parses connection settings from a DBUtilityOptions collection into read-only properties shared
 * by concrete database property classes, and leaves building the actual connection string to a
 * subclass. InitializeProperties takes one of two paths: it either accepts a complete connection
 * string as given, or gathers the server, port, instance, user, password and timeout separately.
 * On the second path, any parse or range failure is wrapped in a DBUtilityException of type
 * InvalidCommandLineArguments. A subclass then calls InitializeConnectionString, which runs
 * ConstructConnectionString only when no string was supplied. DisplayableConnectionString masks
 * the password so the string can be logged.
 */
using System;
using System.Globalization;
using System.Net;
using DBUtility.Exception;
using DBUtility.Resources;
using log4net;

namespace DBUtility.DatabaseProperties
{
    /// <summary>
    /// Base class that implementes common behavior of all database properties.
    /// </summary>
    public abstract class AbstractDatabaseProperties : IDatabaseProperties
    {
        /// <summary>
        /// Initialize
        /// </summary>
        protected AbstractDatabaseProperties()
        {
            // The 30-second default stays in effect when no timeout option is given, and also when
            // a full connection string is supplied, because that branch never reads the timeout
            // option.
            ConnectionTimeoutSeconds = DefaultInitialConnectTimeoutSeconds;
        }

        /// <summary>
        /// "Implements IDatabaseProperties.ProviderName"
        /// </summary>
        public string ProviderName { get; protected set; }

        /// <summary>
        /// "Implements IDatabaseProperties.UserName"
        /// </summary>
        public string UserName { get; protected set; }

        /// <summary>
        /// "Implements IDatabaseProperties.Password"
        /// </summary>
        public string Password { get; protected set; }

        /// <summary>
        /// "Implements IDatabaseProperties.ServerName"
        /// </summary>
        public string ServerName { get; private set; }

        /// <summary>
        /// "Implements IDatabaseProperties.Port"
        /// </summary>
        public int? Port { get; private set; }

        /// <summary>
        /// "Implements IDatabaseProperties.InstanceName"
        /// </summary>
        public string InstanceName { get; protected set; }

        /// <summary>
        /// "Implements IDatabaseProperties.ConnectionString"
        /// </summary>
        public string ConnectionString { get; private set; }

        /// <summary>
        /// "Implements IDatabaseProperties.DisplayableConnectionString"
        /// </summary>
        public string DisplayableConnectionString
        {
            get
            {
                // The connection string stays null until InitializeProperties receives one or
                // InitializeConnectionString constructs one.
                if (ConnectionString == null)
                    return null;

                // string.Replace throws on an empty search value, so a null or empty password
                // returns the string unchanged.
                if (string.IsNullOrEmpty(Password))
                    return ConnectionString;

                // Every occurrence of the password text is masked; for example,
                // "User=sa;Password=abc" with password "abc" becomes "User=sa;Password=********".
                return ConnectionString.Replace(Password, "********");
            }
        }

        /// <summary>
        /// "Implements IDatabaseProperties.ConnectionTimeoutSeconds"
        /// </summary>
        public long ConnectionTimeoutSeconds { get; private set; }

        /// <summary>
        /// "Initialize DatabaseProperties"
        /// </summary>
        public virtual void InitializeProperties(DBUtilityOptions pOptions, DatabaseType pDatabaseType)
        {
            Logger.Debug("AbstractDatabaseProperties.InitializeProperties(): BEGIN.");

            if (pOptions == null) throw new ArgumentNullException("pOptions");

            // When a full connection string is present, every other connection option is ignored.
            if (pOptions.HasOption(DBUtilityOption.ConnectionString))
            {
                ConnectionString = pOptions.GetOption(DBUtilityOption.ConnectionString);
                Logger.Debug("AbstractDatabaseProperties.InitializeProperties(): A full connection string has been specified, skipping verification of specific connection arguments.");
            }
            else
            {
                // SQLite needs no server name; for every other database type, a missing or empty
                // ServerName throws.
                if (pDatabaseType != DatabaseType.SQLite)
                {
                    ServerName = GetRequiredOption(pOptions, DBUtilityOption.ServerName);
                }

                string port = pOptions.GetOption(DBUtilityOption.Port);
                // The port is optional; a null or empty value leaves Port null.
                if (!string.IsNullOrEmpty(port))
                {
                    try
                    {
                        // int.Parse throws on text such as "abc" or on values beyond the int
                        // range, and the catch below converts either failure.
                        Port = int.Parse(port, CultureInfo.CurrentCulture);
                        // Accepted range is 0 to 65535 inclusive; "70000" parses successfully but
                        // fails this check.
                        if (Port < IPEndPoint.MinPort || Port > IPEndPoint.MaxPort)
                            throw new DBUtilityException(DBUtilityErrorType.InvalidCommandLineArguments,
                                    string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.InvalidPortErrorMessage, port, DBUtilityOption.Port.GetCommandLineArgument()));
                    }
                    catch (System.Exception exception)
                    {
                        // The range exception thrown inside the try is also caught here, so it
                        // ends up as the inner exception of a second DBUtilityException carrying
                        // the same message.
                        throw new DBUtilityException(DBUtilityErrorType.InvalidCommandLineArguments,
                                string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.InvalidPortErrorMessage, port, DBUtilityOption.Port.GetCommandLineArgument()), exception);
                    }
                }

                InstanceName = pOptions.GetOption(DBUtilityOption.InstanceName);

                UserName = pOptions.GetOption(DBUtilityOption.UserName);

                // The instance name, user name and password are optional and may remain null.
                Password = pOptions.GetOption(DBUtilityOption.Password);

                string connectionTimeout = pOptions.GetOption(DBUtilityOption.ConnectionTimeout);
                if (!string.IsNullOrEmpty(connectionTimeout))
                {
                    try
                    {
                        // The value is parsed as an int and then stored in a long property.
                        ConnectionTimeoutSeconds = int.Parse(connectionTimeout, CultureInfo.CurrentCulture);
                        // Accepted range is 0 to 3600 inclusive; "0" passes, "3601" is rejected.
                        if (ConnectionTimeoutSeconds < MinInitialConnectTimeoutSeconds || ConnectionTimeoutSeconds > MaxInitialConnectTimeoutSeconds)
                        {
                            throw new DBUtilityException(DBUtilityErrorType.InvalidCommandLineArguments,
                                string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.InvalidConnectionTimeoutErrorMessage, connectionTimeout,
                                    DBUtilityOption.ConnectionTimeout.GetCommandLineArgument(), MinInitialConnectTimeoutSeconds, MaxInitialConnectTimeoutSeconds));
                        }
                    }
                    catch (System.Exception exception)
                    {
                        // As with the port, the range exception thrown above is caught and wrapped
                        // again here.
                        throw new DBUtilityException(DBUtilityErrorType.InvalidCommandLineArguments,
                                string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.InvalidConnectionTimeoutErrorMessage, connectionTimeout,
                                    DBUtilityOption.ConnectionTimeout.GetCommandLineArgument(), MinInitialConnectTimeoutSeconds, MaxInitialConnectTimeoutSeconds), exception);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a required option, throwing an exception when the option has not been specified.
        /// </summary>
        /// <param name="pOptions">The collection of options specified via commandline arguments.</param>
        /// <param name="pOption">The option being retreived.</param>
        /// <returns>The specified option.</returns>
        protected static string GetRequiredOption(DBUtilityOptions pOptions, DBUtilityOption pOption)
        {
            if (pOptions == null) throw new ArgumentNullException("pOptions");

            string value = pOptions.GetOption(pOption);
            // An empty value counts as missing, just like an option that was never specified.
            if (string.IsNullOrEmpty(value))
            {
                throw new DBUtilityException(DBUtilityErrorType.InvalidCommandLineArguments,
                    string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.MissingRequiredOptionErrorMessage, pOption.GetCommandLineArgument()));
            }

            return value;
        }

        /// <summary>
        /// Constructs a connection string if none was already specified.
        /// </summary>
        protected void InitializeConnectionString()
        {
            // Call this after InitializeProperties so that ConstructConnectionString sees the
            // populated properties; a string that was supplied directly is kept unchanged.
            if (ConnectionString == null)
            {
                ConnectionString = ConstructConnectionString();
                // Only the masked form of the string is logged.
                Logger.Debug("AbstractDatabaseProperties.InitializeConnectionString(): Constructed connection string: " + DisplayableConnectionString);
            }
            else
            {
                Logger.Debug("AbstractDatabaseProperties.InitializeConnectionString(): Connection string has already been constructed: " + DisplayableConnectionString);
            }
        }

        /// <summary>
        /// Constructs a connection string based on the specified properties.
        /// </summary>
        /// <returns>The constructed connection string.</returns>
        protected abstract string ConstructConnectionString();

        private static readonly ILog Logger = LogManager.GetLogger(typeof(AbstractDatabaseProperties));
        private const long MinInitialConnectTimeoutSeconds = 0;
        /// <summary>
        /// This is the upper bound of the allowed timeout range; the lower bound is 0.
        /// </summary>
        private const long MaxInitialConnectTimeoutSeconds = 3600;
        private const long DefaultInitialConnectTimeoutSeconds = 30;
    }
}
