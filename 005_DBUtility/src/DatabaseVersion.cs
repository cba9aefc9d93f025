using System;
using log4net;
using DBUtility.Exception;
using DBUtility.Resources;

namespace DBUtility
{
	/// <summary>
	/// Represents a version of an EFT database.
	/// </summary>
	public class DatabaseVersion: IEquatable<DatabaseVersion>, IComparable
	{
		/// <summary>
		/// Represents a schema version wrapping System.Version; comparisons and equality use all
		/// four version parts.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(DatabaseVersion));

		private const string InitialDatabaseVersionString = "0.0.0.0";

		/// <summary>
		/// One shared instance is handed out as InitialVersion and as the default result, so it
		/// must not be changed.
		/// </summary>
		private static readonly DatabaseVersion InitialDatabaseVersion = new DatabaseVersion(InitialDatabaseVersionString);

		private readonly Version _version = new Version(InitialDatabaseVersionString);

		/// <summary>
		/// Instance constructor.
		/// </summary>
		/// <param name="pVersion">Version number string.</param>
		public DatabaseVersion(string pVersion)
		{
			// Throws on a string System.Version cannot parse; RefreshDatabaseState relies on the
			// FormatException for the Oracle case.
			_version = new Version(pVersion);
		}

		/// <summary>
		/// Instance constructor.
		/// </summary>
		/// <param name="pVersion">Version number.</param>
		public DatabaseVersion(Version pVersion)
		{
			if (pVersion == null) {
				throw new ArgumentException("pVersion cannot be null");
			}
			_version = pVersion;
		}

		/// <summary>
		/// Copy constructor for a DatabaseVersion.
		/// </summary>
		/// <param name="pVersion">The Version object to be copied.</param>
		public DatabaseVersion(DatabaseVersion pVersion)
		{
			if (pVersion == null)
			{
				throw new ArgumentException("pVersion cannot be null");
			}
			_version = (Version) pVersion._version.Clone();
		}

		/// <summary>
		/// Gets the initial/default database version.
		/// </summary>
		public static DatabaseVersion InitialVersion
		{
			get { return InitialDatabaseVersion; }
		}

		/// <summary>
		/// Null sorts below any version in the ordering operators below: null &lt; x is true and x
		/// &gt; null is true.
		/// </summary>
		public static bool operator ==(DatabaseVersion pDatabaseVersion1, DatabaseVersion pDatabaseVersion2)
		{
			// Check both for reference and null equality since those are the same.
			if (ReferenceEquals(pDatabaseVersion1, pDatabaseVersion2))
			{
				return true;
			}

			// Check for a null argument at either side.
			if ((((object) pDatabaseVersion1 == null)) || ((object) pDatabaseVersion2 == null))
			{
				return false;
			}

			// Compare the versions.
			return (pDatabaseVersion1._version == pDatabaseVersion2._version);
		}

		public static bool operator >(DatabaseVersion pDatabaseVersion1, DatabaseVersion pDatabaseVersion2)
		{
			// Check both for reference and null equality since those are the same.
			if (ReferenceEquals(pDatabaseVersion1, pDatabaseVersion2))
			{
				return false;
			}

			// Check for a null argument at either side.
			if ((((object)pDatabaseVersion1 == null)))
			{
				return false;
			}
			if (((object)pDatabaseVersion2 == null))
			{
				return true;
			}

			// Compare the versions.
			return (pDatabaseVersion1._version > pDatabaseVersion2._version);
		}

		public static bool operator >=(DatabaseVersion pDatabaseVersion1, DatabaseVersion pDatabaseVersion2)
		{
			// Check both for reference and null equality since those are the same.
			if (ReferenceEquals(pDatabaseVersion1, pDatabaseVersion2))
			{
				return true;
			}

			// Check for a null argument at either side.
			if ((((object)pDatabaseVersion1 == null)))
			{
				return false;
			}
			if (((object)pDatabaseVersion2 == null))
			{
				return true;
			}

			// Compare the versions.
			return (pDatabaseVersion1._version >= pDatabaseVersion2._version);
		}

		public static bool operator !=(DatabaseVersion pDatabaseVersion1, DatabaseVersion pDatabaseVersion2)
		{
			return (!(pDatabaseVersion1 == pDatabaseVersion2));
		}

		public static bool operator <(DatabaseVersion pDatabaseVersion1, DatabaseVersion pDatabaseVersion2)
		{
			// Check both for reference and null equality since those are the same.
			if (ReferenceEquals(pDatabaseVersion1, pDatabaseVersion2))
			{
				return false;
			}

			// Check for a null argument at either side.
			if ((((object)pDatabaseVersion1 == null)))
			{
				return true;
			}
			if (((object)pDatabaseVersion2 == null))
			{
				return false;
			}

			// Compare the versions.
			return (pDatabaseVersion1._version < pDatabaseVersion2._version);
		}

		public static bool operator <=(DatabaseVersion pDatabaseVersion1, DatabaseVersion pDatabaseVersion2)
		{
			// Check both for reference and null equality since those are the same.
			if (ReferenceEquals(pDatabaseVersion1, pDatabaseVersion2))
			{
				return true;
			}

			// Check for a null argument at either side.
			if ((((object)pDatabaseVersion1 == null)))
			{
				return true;
			}
			if (((object)pDatabaseVersion2 == null))
			{
				return false;
			}

			// Compare the versions.
			return (pDatabaseVersion1._version <= pDatabaseVersion2._version);
		}

		/// <summary>
		/// Queries the specified database connection for information indicating whether the database that it is present in
		/// has been initialized with the EFT schema or not.
		/// </summary>
		/// <param name="pDatabaseConnection">Database connection.</param>
		/// <returns>True if target database's version table or initialization table exists, otherwise false.</returns>
		public static bool IsDatabaseInitialized(DatabaseConnection pDatabaseConnection)
		{
			if (pDatabaseConnection == null) {
				throw new ArgumentNullException("pDatabaseConnection");
			}

			if (VersionTableExists(pDatabaseConnection)) {
				return true;
			}

			// Either the version table or the initialization table counts as initialized, so a
			// schema with only the latter reports initialized at version 0.0.0.0.
			return pDatabaseConnection.TableExists(pDatabaseConnection.Handler.InitializedTableName);
		}

		/// <summary>
		/// Gets the version number of the target database to which the specified database connection connects.
		/// </summary>
		/// <param name="pDatabaseConnection">Database connection.</param>
		/// <returns></returns>
		public static DatabaseVersion GetDatabaseVersion(DatabaseConnection pDatabaseConnection)
		{
			Logger.Debug("DatabaseVersion.GetDatabaseVersion(): BEGIN");
			if (pDatabaseConnection == null) {
				throw new ArgumentNullException("pDatabaseConnection");
			}

			DatabaseVersion result = DatabaseVersion.InitialVersion;

			if (!VersionTableExists(pDatabaseConnection)) {
				return result;
			}

			using (var command = pDatabaseConnection.CreateCommand())
			{
				command.Connection = pDatabaseConnection.Connection;
				command.CommandText = pDatabaseConnection.Handler.GetTypedResource(SqlCommand.SelectVersion);
				
				using(var reader = command.ExecuteReader())
				{
					if(reader.Read())
					{
						// Only the first column of the first row is read; a non-string value fails
						// the cast.
						return new DatabaseVersion((string) reader[0]);
					}
					else if (DatabaseType.SQLite == pDatabaseConnection.DatabaseType)
					{
						return DatabaseVersion.InitialDatabaseVersion; // default version for SQLite
					}
					else
					{
						throw new DBUtilityException(DBUtilityErrorType.GeneralError, DBUtilityStrings.NoRowsInVersionTableErrorMessage);
					}
				}
			}
		}

		/// <summary>
		/// Updates the version number of the target database to which the specified database connection connects.
		/// </summary>
		/// <param name="pDatabaseConnection">Database connection.</param>
		/// <param name="pVersion">Database version.</param>
		public static void UpdateDatabaseVersion(DatabaseConnection pDatabaseConnection, DatabaseVersion pVersion)
		{
			Logger.Debug("DatabaseVersion.UpdateDatabaseVersion(): BEGIN");
			if (pDatabaseConnection == null) {
				throw new ArgumentNullException("pDatabaseConnection");
			}
			if (pVersion == null) {
				throw new ArgumentNullException("pVersion");
			}

			string sql = pDatabaseConnection.Handler.GetTypedResource(SqlCommand.UpdateVersion);
			// The version text goes into placeholder {0} of the resource SQL; the invariant
			// culture keeps the formatting fixed.
			sql = string.Format(System.Globalization.CultureInfo.InvariantCulture, sql, pVersion);
			pDatabaseConnection.ExecuteNonQuery(sql);
		}

		public static bool VersionTableExists(DatabaseConnection pDatabaseConnection)
		{
			Logger.Debug("DatabaseVersion.VersionTableExists(): BEGIN");
			if (pDatabaseConnection == null) {
				throw new ArgumentNullException("pDatabaseConnection");
			}
			if(pDatabaseConnection.Handler == null) {
				throw new ArgumentException("Handler is null.", "pDatabaseConnection");
			}
			return pDatabaseConnection.TableExists(pDatabaseConnection.Handler.VersionTableName);
		}

		public static bool VersionTableHasRows(DatabaseConnection pDatabaseConnection)
		{
			Logger.Debug("DatabaseVersion.VersionTableHasRows(): BEGIN");
			if (pDatabaseConnection == null) {
				throw new ArgumentNullException("pDatabaseConnection");
			}
			if(pDatabaseConnection.Handler == null) {
				throw new ArgumentException("Handler is null.", "pDatabaseConnection");
			}
			return pDatabaseConnection.TableHasRows(pDatabaseConnection.Handler.VersionTableName);
		}

		public static void CreateVersionTable(DatabaseConnection pDatabaseConnection,
			DatabaseVersion pVersion)
		{
			Logger.Debug("DatabaseVersion.CreateVersionTable(): BEGIN");
			if (pDatabaseConnection == null) {
				throw new ArgumentNullException("pDatabaseConnection");
			}
			if (pVersion == null) {
				throw new ArgumentNullException("pVersion");
			}

			string sql = pDatabaseConnection.Handler.GetTypedResource(SqlCommand.CreateVersionTable);
			pDatabaseConnection.ExecuteNonQuery(sql);
			// The new table receives its first row right after creation, so it is never left
			// empty.
			InsertVersion(pDatabaseConnection, pVersion);
		}

		/// <summary>
		/// Null sorts before every version, matching the operators; a non-DatabaseVersion throws.
		/// </summary>
		public int CompareTo(Object pObj)
		{
			if (pObj == null)
			{
				return 1;
			}

			DatabaseVersion databaseVersion = pObj as DatabaseVersion;
			if ((Object) databaseVersion == null)
			{
				throw new ArgumentException("Object is not a DatabaseVersion");
			}
			return _version.CompareTo(databaseVersion._version);
		}

		public override int GetHashCode()
		{
			return _version.GetHashCode();
		}

		public bool Equals(DatabaseVersion pOther)
		{
			if (pOther == null) {
				return false;
			}
			return (_version.Equals(pOther._version));
		}

		public override bool Equals(Object pObj)
		{
			if (pObj == null) {
				return false;
			}

			DatabaseVersion databaseVersion = pObj as DatabaseVersion;
			if (databaseVersion == null) {
				return false;
			}

			return Equals(databaseVersion);
		}

		public override string ToString()
		{
			return _version.ToString();
		}

		private static void InsertVersion(DatabaseConnection pDatabaseConnection, DatabaseVersion pVersion)
		{
			string sql = pDatabaseConnection.Handler.GetTypedResource(SqlCommand.InsertVersion);
			sql = string.Format(System.Globalization.CultureInfo.InvariantCulture, sql, pVersion);
			pDatabaseConnection.ExecuteNonQuery(sql);
		}
	}
}
