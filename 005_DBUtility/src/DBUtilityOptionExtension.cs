using System;
using System.Resources;
using System.Reflection;
using log4net;

namespace DBUtility
{
	/// <summary>
	/// Provides extension methods to be used with DBUtilityOption values.
	/// </summary>
	public static class DBUtilityOptionExtension
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(DBUtilityOptionExtension));
		
		private static readonly ResourceManager ResourceManager =
			new ResourceManager("DBUtility.Resources.DBUtilityStrings", Assembly.GetExecutingAssembly());
		   
		/// <summary>
		/// Gets the command line argument for the specified DBUtilityOption as it should be used in a specific string.
		/// </summary>
		/// <param name="pOption">DBUtilityOption value.</param>
		/// <returns></returns>
		public static string GetCommandLineArgument(this DBUtilityOption pOption)
		{
			// Options stored with a trailing "=" lose it here, e.g. "scripts=" becomes "-scripts".
			return "-" + GetCommandLineArgumentWithoutEquals(pOption);
		}

		public static string GetCommandLineArgumentWithoutEquals(this DBUtilityOption pOption)
		{
			string commandLineOption = GetCommandLineOption(pOption);

			if (commandLineOption.EndsWith("=", StringComparison.OrdinalIgnoreCase))
			{
				return commandLineOption.Substring(0, commandLineOption.Length - 1);
			}
			else
			{
				return commandLineOption;
			}
		}
		
		/// <summary>
		/// A missing key makes ResourceManager return null, which the EndsWith caller would then
		/// throw on; lookup errors are logged and rethrown.
		/// </summary>
		public static string GetCommandLineOption(this DBUtilityOption pOption)
		{
			try
			{
				return ResourceManager.GetString("Option_" + pOption.ToString());
			}
			catch(System.Exception ex)
			{
				Logger.Error("DBUtilityOptionExtension.GetCommandLineOption(): Failed to retrieve command line argument for: " + pOption.ToString(), ex);
				throw;
			}
		}
	}
}
