/*
 * Static entry points that build User objects for one site and call their load or save methods.
 * GetDetail and GetAllUsers read users from the server. The UpdateDetail family copies plain
 * arguments into a new User, turning bools into EFTAdvBool pairs on the way, then calls Save,
 * which creates the user when missing. Every overload ends in the EFTAdvBool version, where a null
 * Active leaves the enable flag at its struct default.
 */
using System;
using System.Collections.Generic;
using SFTPCOMINTERFACELib;

using System.Diagnostics;

namespace CaldaVel.EFTServices
{
	public static class UserHelper
	{
		/// <summary>
		/// Loads both settings groups. A missing user or site surfaces as the ApplicationException
		/// thrown inside User.Load.
		/// </summary>
		public static User GetDetail(string SiteName, string UserName)
		{
			Trace.TraceInformation("START-> GetDetail() ");
			Trace.Indent();


			User u = new User(SiteName, UserName);
			u.Load();

			Trace.Unindent();
			Trace.TraceInformation("END-> GetDetail() ");

			return u;
		}

		/// <summary>
		/// With both flags false, each returned User carries only the site and user name. With
		/// either flag set, each user opens its own connections, and an exception for one user ends
		/// the call without returning the list.
		/// </summary>
		public static List<User> GetAllUsers(string SiteName, bool RetriveGeneralSettings, bool RetreveConnectionSettings)
		{
			List<User> users = new List<User>();

			Site s = new Site(SiteName);
			foreach (string UserName in s.GetAllUserNames())
			{
				User u = new User(SiteName, UserName);
				if (RetriveGeneralSettings)
					u.LoadGeneralSettings();
				if (RetreveConnectionSettings)
					u.LoadConnectionSettings();

				users.Add(u);
			}

			return users;
		}

		/// <summary>
		/// Update the user detail for Active Marshal Setting
		/// </summary>
		public static void UpdateActiveUserDetail(string SiteName, string UserName, string Description, bool HasHomeFolder, string HomeFolder, bool IsHomeFolderRoot, bool CanExpire, DateTime ExpirationDate, string Password, string FullName, string Email, bool EnableHTTP, bool EnableHTTPS, bool EnableFTP, bool EnableWTC, bool EnableFTPS, bool EnableSFTP, bool ValidHomeFolder)
		{
			// Passes Active true, so the account is written as explicitly enabled. The empty
			// custom fields are skipped by SaveGeneralSettings.
			UpdateDetail(SiteName, true, UserName, Description, HasHomeFolder, HomeFolder, IsHomeFolderRoot, CanExpire, ExpirationDate, Password, FullName, Email, EnableHTTP, EnableHTTPS, EnableFTP, EnableWTC, EnableFTPS, EnableSFTP, ValidHomeFolder, "", "", "");
		}

		//Obsolete
		[Obsolete("This is an obsolete version, the function still working, however, you should use the new version of UpdateDetail")]
		public static void UpdateDetail(string SiteName, string Name, string Description, bool HasHomeFolder, string HomeFolder, bool IsHomeFolderRoot, bool CanExpire, DateTime ExpirationDate, string Password, string FullName, string Email, bool EnableHTTP, bool EnableHTTPS, bool EnableFTP, bool EnableWTC, bool EnableFTPS, bool EnableSFTP, bool ValidHomeFolder)
		{
			// A null Active here becomes an inherited enable flag in the overload below. Null
			// custom fields are left unwritten.
			UpdateDetail(SiteName, null, Name, Description, HasHomeFolder, HomeFolder, IsHomeFolderRoot, CanExpire, ExpirationDate, Password, FullName, Email, EnableHTTP, EnableHTTPS, EnableFTP, EnableWTC, EnableFTPS, EnableSFTP, ValidHomeFolder, null, null, null);
		}


		public static void UpdateDetail(string SiteName, bool? Active, string Name, string Description, bool HasHomeFolder, string HomeFolder, bool IsHomeFolderRoot, bool CanExpire, DateTime ExpirationDate, string Password, string FullName, string Email, bool EnableHTTP, bool EnableHTTPS, bool EnableFTP, bool EnableWTC, bool EnableFTPS, bool EnableSFTP, bool ValidHomeFolder, string CustomField1, string CustomField2, string CustomField3)
		{
			// A single instance is reused in the explicit branch, so each TransformValue call there
			// returns the inherited flag left by the previous call. The other branch passes Active
			// as inherited and every other flag as its own explicit value.
			EFTAdvBool v = new EFTAdvBool();


			// Active false gives Enable (false, explicit), written as abFalse. Active true gives
			// abTrue. Active null gives (true, inherited), written as abInherited.
			if (Active != null)
				UpdateDetail(SiteName, v.TransformValue((bool)Active, false), Name, Description, v.TransformValue(HasHomeFolder, false), HomeFolder, v.TransformValue(IsHomeFolderRoot, false), v.TransformValue(CanExpire, false), ExpirationDate, Password, FullName, Email, v.TransformValue(EnableHTTP, false), v.TransformValue(EnableHTTPS, false), v.TransformValue(EnableFTP, false), v.TransformValue(EnableWTC, false), v.TransformValue(EnableFTPS, false), v.TransformValue(EnableSFTP, false), ValidHomeFolder, CustomField1, CustomField2, CustomField3);
			else
				UpdateDetail(SiteName, new EFTAdvBool(true, true), Name, Description, new EFTAdvBool(HasHomeFolder, false), HomeFolder, new EFTAdvBool(IsHomeFolderRoot, false), new EFTAdvBool(CanExpire, false), ExpirationDate, Password, FullName, Email, new EFTAdvBool(EnableHTTP, false), new EFTAdvBool(EnableHTTPS, false), new EFTAdvBool(EnableFTP, false), new EFTAdvBool(EnableWTC, false), new EFTAdvBool(EnableFTPS, false), new EFTAdvBool(EnableSFTP, false), ValidHomeFolder, CustomField1, CustomField2, CustomField3);
		}

		/// <summary>
		/// Save creates the user if needed. ValidHomeFolder is accepted but never used.
		/// </summary>
		public static void UpdateDetail(string SiteName, EFTAdvBool? Active, string UserName, string Description, EFTAdvBool HasHomeFolder, string HomeFolder, EFTAdvBool IsHomeFolderRoot, EFTAdvBool CanExpire, DateTime ExpirationDate, string Password, string FullName, string Email, EFTAdvBool EnableHTTP, EFTAdvBool EnableHTTPS, EFTAdvBool EnableFTP, EFTAdvBool EnableWTC, EFTAdvBool EnableFTPS, EFTAdvBool EnableSFTP, bool ValidHomeFolder, string CustomField1, string CustomField2, string CustomField3)
		{
			Trace.TraceInformation("START-> GetDetail() ");
			Trace.Indent();



			User u = new User(SiteName, UserName);

			// When Active is null, Enable keeps its struct default (false, not inherited), which
			// SaveGeneralSettings writes as abFalse.
			if (Active != null)
				u.Enable = (EFTAdvBool)Active;
			u.Description = Description;
			u.HasHomeFolder = HasHomeFolder;
			u.HomeFolder = HomeFolder;
			u.IsHomeFolderRoot = IsHomeFolderRoot;

			u.Expire = CanExpire;
			u.ExpirationDate = ExpirationDate;

			// Password type and auto-assign are never set here, so saves use password type 0 and
			// create no physical home folder. A null or empty password leaves an existing user's
			// password unchanged.
			u.Password = Password;

			//More Options

			u.FullName = FullName;
			u.Email = Email;
			u.CustomField1 = CustomField1;
			u.CustomField2 = CustomField2;
			u.CustomField3 = CustomField3;

			//Ports
			u.ConnectionsSettings.HTTP = EnableHTTP;
			u.ConnectionsSettings.HTTPS = EnableHTTPS;
			u.ConnectionsSettings.FTP = EnableFTP;
			u.ConnectionsSettings.FTPS = EnableFTPS;
			u.ConnectionsSettings.SFTP = EnableSFTP;


			u.ConnectionsSettings.WTC = EnableWTC;
			//SAVE

			u.Save();

			Trace.Unindent();
			Trace.TraceInformation("END-> GetDetail() ");
		}
	}
}
