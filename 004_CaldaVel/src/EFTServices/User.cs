/*
 * Reads and writes one EFT server user account through the inherited connection, holding the
 * server's three-state settings as EFTAdvBool pairs of a value and an inherited flag. The load,
 * save and delete steps call Connect, look the user up through LoadInterface, call the server
 * through Connection.IUserSetting or Connection.ISite, and call Close in a finally block.
 * LoadInterface is what sets Connection.ISite and Connection.IUserSetting. Load reads general
 * settings and then connection settings. Save writes general settings first, because that step
 * creates a missing user, while the connection step throws when the user is absent.
 */
using System;
using System.Linq;
using SFTPCOMINTERFACELib;

using System.Diagnostics;

using CaldaVel.EFTAdhoc.Common;

namespace CaldaVel.EFTServices
{
	/// <summary>
	/// Holds the user's fields between a load and a save. The password, password type and
	/// auto-assign flag are write-only, and only the save methods read them.
	/// </summary>
	[Serializable]
	public class User : ClientSettings, IEFTObject
	{
		string _Password;
		bool _AutoAssignFolder;
		/// <summary>
		/// If never set, the enum field defaults to zero, so CreateUserEx and ChangeUserPassword
		/// receive 0 as the password type.
		/// </summary>
		PasswordType _PasswordType;

		/// <summary>
		/// Enable and Expire are structs, so a new User starts with both at Value false and
		/// Inherited false. Saved unchanged, Enable is sent as abFalse.
		/// </summary>
		public EFTAdvBool Enable;
		public EFTAdvBool Expire;//Can Password Expire

		public string UserSettingTemplate { get; set; }

		public string UserName { get; set; }
		/// <summary>
		/// Reads only Value and ignores Inherited. For example, a pair of (false, inherited)
		/// reports inactive whatever the inherited setting is.
		/// </summary>
		public bool IsActive { get { return Enable.Value; } }
		public bool CanExpire { get { return Expire.Value; } }

		/// <summary>
		/// Sent to the server only when CanExpire is true. Otherwise the save sends
		/// default(DateTime).
		/// </summary>
		public DateTime ExpirationDate { get; set; }

		public EFTAdvBool HasHomeFolder;

		public EFTAdvBool IsHomeFolderRoot;

		/// <summary>
		/// Read and written field by field by the connection-settings methods, one EFTAdvBool per
		/// protocol.
		/// </summary>
		public UserConnectionsSettingsData ConnectionsSettings;

		public string Password
		{
			set { _Password = value; }
		}

		public PasswordType Passwordtype
		{
			set { _PasswordType = value; }
		}

		//More Information
		public string FullName { get; set; }
		public string Phone { get; set; }
		public string Fax { get; set; }
		public string Email { get; set; }
		public string Pager { get; set; }
		public string CustomField1 { get; set; }
		public string CustomField2 { get; set; }
		public string CustomField3 { get; set; }
		public string Comments { get; set; }

		public bool AutoAssignFolder
		{
			set { _AutoAssignFolder = value; }
		}

		/// <summary>
		/// Sets only the identity. Nothing is fetched until Load, LoadGeneralSettings or
		/// LoadConnectionSettings is called.
		/// </summary>
		public User(string SiteName,string UserName)
		{
			this.UserName = UserName;
			this.SiteName = SiteName;
			this.useConfigurationFile = true;
		}

		public void LoadGeneralSettings()
		{
			Trace.TraceInformation("START-> LoadGeneralSettings from EFT Server");
			Trace.Indent();

			Connect();
			try
			{
				// A false lookup (missing site, missing user, or any error during the lookup) ends
				// in ApplicationException, and the finally block still calls Close.
				if (LoadInterface())
				{
					this.Description = this.Connection.IUserSetting.GetDescription();


					object ExpDate=new object();
					// Expire's inherited flag is taken from whether ExpDate came back non-null,
					// not from a separate out value as the other flags are.
					this.Expire.SetValue(this.Connection.IUserSetting.GetExpirationDate(out ExpDate), ExpDate != null);
					// A null date from the server, the inherited case, leaves the default date.
					this.ExpirationDate = ExpDate != null ? (System.DateTime)ExpDate : default(DateTime);

					//More Information
					this.FullName = this.Connection.IUserSetting.FullName;
					this.Email = this.Connection.IUserSetting.Email;
					this.CustomField1 = this.Connection.IUserSetting.Custom1;
					this.CustomField2 = this.Connection.IUserSetting.Custom2;
					this.CustomField3 = this.Connection.IUserSetting.Custom3;
					object Inherited;
					// Each out Inherited must come back as a boxed bool. A null or any other type
					// makes the cast throw, and Close still runs in finally.
					this.Enable.SetValue(this.Connection.IUserSetting.GetEnableAccount(out Inherited), (bool)Inherited);

					//Advance
					this.IsHomeFolderRoot.SetValue(this.Connection.IUserSetting.GetHomeDirIsRoot(out Inherited), (bool)Inherited);
					// The home folder is read as a plain string with no inherited flag, unlike
					// HasHomeFolder below.
					this.HomeFolder = this.Connection.IUserSetting.GetHomeDirString();
					this.HasHomeFolder.SetValue(this.Connection.IUserSetting.GetHomeDir(out Inherited), (bool)Inherited);
				}
				else
					throw new ApplicationException("User not found");
			}
			finally
			{

				Close();
			}

			Trace.Unindent();
			Trace.TraceInformation("END-> LoadGeneralSettings from EFT Server");
		}

		public void LoadConnectionSettings()
		{
			Trace.TraceInformation("START-> LoadConnectionSettings from EFT Server");
			Trace.Indent();

			Connect();
			try
			{
				if (LoadInterface())
				{
					object Inherited;

					// The same read pattern is used for all six protocol flags, with WTC filled
					// from the applet setting.
					this.ConnectionsSettings.HTTP.SetValue(this.Connection.IUserSetting.GetClearHTTP(out Inherited), (bool)Inherited);
					this.ConnectionsSettings.HTTPS.SetValue(this.Connection.IUserSetting.GetHTTPS(out Inherited), (bool)Inherited);
					this.ConnectionsSettings.FTP.SetValue(this.Connection.IUserSetting.GetClearFTP(out Inherited), (bool)Inherited);
					this.ConnectionsSettings.FTPS.SetValue(this.Connection.IUserSetting.GetFTPS(out Inherited), (bool)Inherited);
					this.ConnectionsSettings.SFTP.SetValue(this.Connection.IUserSetting.GetSFTP(out Inherited), (bool)Inherited);
					this.ConnectionsSettings.WTC.SetValue(this.Connection.IUserSetting.GetAppletEnabled(out Inherited), (bool)Inherited);
				}
				else
					throw new ApplicationException("User not found");
			}
			finally
			{

				Close();
			}

			Trace.Unindent();
			Trace.TraceInformation("END-> LoadConnectionSettings from  EFT Server");
		}

		
		/// <summary>
		/// Creates the user when it does not exist, then writes the general fields. Any exception
		/// after Connect is logged and passed on to the caller.
		/// </summary>
		public void SaveGeneralSettings()
		{
			Trace.TraceInformation("START-> Save GeneralSettings");
			Trace.Indent();

			// Becomes true only when this call created the user. That suppresses the later
			// password change, since CreateUserEx already received the password.
			bool loaded = false;

			Connect();
			try
			{
				object expDate;

				// For a missing user, server settings are refreshed and CreateUserEx is tried up
				// to twice. The user is then looked up again, with one more refresh before giving
				// up with ApplicationException.
				if (!LoadInterface())
				{
					// Try to create user
					// if it fail, refresh configuration and try again
					GlobalFunction.Log(string.Format("User didn't exist", UserName), LogLevelTypes.Verbose);
					Connection.IServer.RefreshSettings();

					GlobalFunction.Log(string.Format("Creating User via CreateUserEx", UserName), LogLevelTypes.Verbose);
										bool success = false;
										try
										{
											// The first attempt's failure is only logged. The
											// second attempt below runs after a reconnect, and its
											// exception reaches the outer catch. The lookup's
											// reconnect may have left a connection without the site.
											Connection.ISite = Connection.GetISite(SiteName);
											// The new user is created at the settings level named
											// by Configuration.Adhoc.SettingsLevel. Any
											// UserSettingTemplate is applied later by
											// MoveUserToSettingsLevel.
											Connection.ISite.CreateUserEx(UserName, _Password, (int)_PasswordType,
																			  Description, "", false, false,
																			  Configuration.Adhoc.SettingsLevel,
																			  SFTPAdvBool.abInherited);
											success = true;
										}
										catch (Exception ex)
										{
											GlobalFunction.Log(
												string.Format(
													"CreateUserEX failed with {0}. A second attempt will be made.",
													ex.ToString()), LogLevelTypes.Error);
										}
					
										if (!success)
										{
											GlobalFunction.Log(string.Format("Creating User via CreateUserEx (Try #2)", UserName), LogLevelTypes.Verbose);
					
											// retry if it is fail the first time
											Connect();
											Connection.ISite = Connection.GetISite(SiteName);
											Connection.ISite.CreateUserEx(UserName, _Password, (int)_PasswordType,
																			  Description, "", false, false,
																			  Configuration.Adhoc.SettingsLevel,
																			  SFTPAdvBool.abInherited);
										}
					
										GlobalFunction.Log(string.Format("User Successfully created", UserName), LogLevelTypes.Verbose);

					if (!LoadInterface())
					{
						GlobalFunction.Log(string.Format("User didn't exist again!", UserName), LogLevelTypes.Verbose);
						Connection.IServer.RefreshSettings();

						if (LoadInterface())
							loaded = true;
						else
						{
							GlobalFunction.Log(string.Format("Throwing exception - Error Loading User", UserName), LogLevelTypes.Verbose);
							throw new ApplicationException("Error Loading User");
						}
					}
					else
                    {
						GlobalFunction.Log(string.Format("User Set To ", UserName),
											   LogLevelTypes.Verbose);
						loaded = true;
                    }

				}
				else { GlobalFunction.Log(string.Format("User already existed!", UserName), LogLevelTypes.Verbose); }

				GlobalFunction.Log(string.Format("Proceeding ...", UserName), LogLevelTypes.Verbose);
				if (Description != null) 
				{
					GlobalFunction.Log(string.Format("Setting Description",UserName), LogLevelTypes.Verbose);
					this.Connection.IUserSetting.SetDescription(Description);
				}
				// If the user already existed and _Password is non-empty, loaded is false and the
				// password is changed. If the user was created here, loaded is true and this is
				// skipped. A null or empty password is never sent.
				if (!loaded && !string.IsNullOrEmpty(this._Password))
				{
					GlobalFunction.Log(string.Format("Changing Password"), LogLevelTypes.Verbose);
					this.Connection.ISite.ChangeUserPassword(UserName, _Password, (int)_PasswordType);
					GlobalFunction.Log(string.Format("Password Successfully Set"), LogLevelTypes.Verbose);
				}

				//Can user Expire
				if (CanExpire) expDate = ExpirationDate;
				else expDate = default(DateTime);

				GlobalFunction.Log(string.Format("Setting Expiration Date"), LogLevelTypes.Verbose);
				// expDate is an object because the call takes it by ref. When CanExpire is false,
				// the default DateTime is sent together with false.
				this.Connection.IUserSetting.SetExpirationDate(ref expDate, CanExpire);

				//More Information
				
				if (Email != null)
				{
					// Email and FullName are written whenever they are non-null, so an empty
					// string is sent. Custom fields are skipped when empty, leaving the server
					// values as they were.
					this.Connection.IUserSetting.Email = Email;
				}
				if (!string.IsNullOrEmpty(CustomField1))
				{
					this.Connection.IUserSetting.Custom1 = CustomField1;
				}
				if (!string.IsNullOrEmpty(CustomField2))
				{
					this.Connection.IUserSetting.Custom2 = CustomField2;
				}
				if (!string.IsNullOrEmpty(CustomField3))
				{
					this.Connection.IUserSetting.Custom3 = CustomField3;
				}
				if (Email != null)
				{
					this.Connection.IUserSetting.Email = Email;
				}
				GlobalFunction.Log(string.Format("Setting Home Root"), LogLevelTypes.Verbose);
				// The home-is-root flag is always written, even when no home folder is given.
				this.Connection.IUserSetting.SetHomeDirIsRoot(this.IsHomeFolderRoot.GetValue());

				if (!string.IsNullOrEmpty(HomeFolder))
				{
					this.Connection.IUserSetting.SetHomeDirString(HomeFolder);
					// HasHomeFolder is sent only together with a non-empty HomeFolder. With an
					// empty folder, the server's home-folder settings are not touched.
					this.Connection.IUserSetting.SetHomeDir(this.HasHomeFolder.GetValue());

					if (_AutoAssignFolder)
					{
						try
						{
							// Runs only when AutoAssignFolder was set to true. A failure is
							// logged, and Connect is called again before the remaining writes.
							this.Connection.ISite.CreatePhysicalFolder(this.HomeFolder);
						}
						catch (Exception)
						{
							// maybe the folder is already there
							GlobalFunction.Log(string.Format("Home directory creation error"), LogLevelTypes.Verbose);
							Connect();
						}
					}
				}
				GlobalFunction.Log(string.Format("Enabling Account"), LogLevelTypes.Verbose);
				// With Enable left at its default (Value false, Inherited false), this sends
				// abFalse and the account is disabled.
				this.Connection.IUserSetting.SetEnableAccount(this.Enable.GetValue());

				// (!) Check if work before settting property is null
				if (!string.IsNullOrEmpty(HomeFolder))
				{
					this.Connection.IUserSetting.SetHomeDirString(HomeFolder);
				}
				if (FullName != null)
				{
					this.Connection.IUserSetting.FullName = FullName;
				}

				if (UserSettingTemplate != null)
				{
					GlobalFunction.Log(string.Format("Moving user to settings level"), LogLevelTypes.Verbose);
					// Runs whenever the template is non-null, so an empty string is still passed
					// to the server.
					this.Connection.ISite.MoveUserToSettingsLevel(UserName, UserSettingTemplate);
				}

			}
			catch(Exception ex)
			{
				GlobalFunction.Log(string.Format("User.SaveGeneralSettings {0}", ex.ToString()), LogLevelTypes.Error);
				// The log records the full exception, and the bare throw keeps the original stack
				// trace. Close in finally still runs.
				throw;
			}
			finally
			{
				GlobalFunction.Log(string.Format("Completed Save General Settings!"), LogLevelTypes.Verbose);
				Close();
			}

			Trace.Unindent();
			Trace.TraceInformation("END-> Save GeneralSettings");
		}

		public void SaveConnectionSettings()
		{
			Trace.TraceInformation("START-> SaveConnectionSettings from EFT Server");
			Trace.Indent();

			Connect();
			try
			{
				// The user must already exist here. Save ensures this by running
				// SaveGeneralSettings first.
				if (LoadInterface())
				{
					if (!LoadInterface())//Create User
					{
						Connection.ISite.CreateUserEx(UserName, _Password, (int)_PasswordType, Description, "", false, false, "", SFTPAdvBool.abInherited);
					}

					// Every protocol follows GetValue's rule that Inherited wins over Value. For
					// example, (true, inherited) writes abInherited and (true, not inherited)
					// writes abTrue.
					if (ConnectionsSettings.HTTP.Inherited)
						Connection.IUserSetting.SetClearHTTP(SFTPAdvBool.abInherited);
					else
						if (ConnectionsSettings.HTTP.Value)
							Connection.IUserSetting.SetClearHTTP(SFTPAdvBool.abTrue);
						else
							Connection.IUserSetting.SetClearHTTP(SFTPAdvBool.abFalse);

					if (ConnectionsSettings.HTTPS.Inherited)
						Connection.IUserSetting.SetHTTPS(SFTPAdvBool.abInherited);
					else
						if (ConnectionsSettings.HTTPS.Value)
							Connection.IUserSetting.SetHTTPS(SFTPAdvBool.abTrue);
						else
							Connection.IUserSetting.SetHTTPS(SFTPAdvBool.abFalse);


					if (ConnectionsSettings.FTP.Inherited)
						Connection.IUserSetting.SetClearFTP(SFTPAdvBool.abInherited);
					else
						if (ConnectionsSettings.FTP.Value)
							Connection.IUserSetting.SetClearFTP(SFTPAdvBool.abTrue);
						else
							Connection.IUserSetting.SetClearFTP(SFTPAdvBool.abFalse);

					if (ConnectionsSettings.SFTP.Inherited)
						Connection.IUserSetting.SetSFTP(SFTPAdvBool.abInherited);
					else
						if (ConnectionsSettings.SFTP.Value)
							Connection.IUserSetting.SetSFTP(SFTPAdvBool.abTrue);
						else
							Connection.IUserSetting.SetSFTP(SFTPAdvBool.abFalse);

					if (ConnectionsSettings.FTPS.Inherited)
						Connection.IUserSetting.SetFTPS(SFTPAdvBool.abInherited);
					else
						if (ConnectionsSettings.FTPS.Value)
							Connection.IUserSetting.SetFTPS(SFTPAdvBool.abTrue);
						else
							Connection.IUserSetting.SetFTPS(SFTPAdvBool.abFalse);


					// WTC is written as the server's applet setting.
					if (ConnectionsSettings.WTC.Inherited)
						Connection.IUserSetting.SetAppletEnabled(SFTPAdvBool.abInherited);
					else
						if (ConnectionsSettings.WTC.Value)
							Connection.IUserSetting.SetAppletEnabled(SFTPAdvBool.abTrue);
						else
							Connection.IUserSetting.SetAppletEnabled(SFTPAdvBool.abFalse);

				}
				else
					throw new ApplicationException("User not found");
			}
			finally
			{

				Close();
			}

			Trace.Unindent();
			Trace.TraceInformation("END-> SaveConnectionSettings from EFT Server");
		}


		/// <summary>
		/// Opens and closes its own connection around the lookup. Any exception is swallowed,
		/// Connect is called again and the result is false, so callers see a lookup error the same
		/// as a missing user.
		/// </summary>
		bool LoadInterface()
		{
			Connect();
			try
			{
				if (Connection.SiteExist(SiteName))
				{
					Connection.ISite = Connection.GetISite(SiteName);
					Connection.IUserSetting = Connection.GetIUserSettings(UserName);
					// A site that exists but returns no user settings object counts as not found.
					return (Connection.IUserSetting != null);
				}
				else
					return false;
			}
			catch { Connect(); return false; }
			finally {Close();}
		}

		/// <summary>
		/// Also leaves Connection.ISite and Connection.IUserSetting set as a side effect of the
		/// lookup.
		/// </summary>
		public bool Exist()
		{
			return LoadInterface();
		}

		/// <summary>
		/// Each settings group opens its own connection. If the general load throws, connection
		/// settings are not read.
		/// </summary>
		public void Load()
		{
			Trace.TraceInformation("START-> Load User from EFT Server");
			Trace.Indent();

			LoadGeneralSettings();
			LoadConnectionSettings();

			Trace.Unindent();
			Trace.TraceInformation("END-> Load User from EFT Server");
		}

		/// <summary>
		/// The order matters: SaveGeneralSettings creates a missing user, and
		/// SaveConnectionSettings throws "User not found" without one.
		/// </summary>
		public void Save()
		{
			Trace.TraceInformation("START-> Save User Detail");
			Trace.Indent();

			// save user general settings
			SaveGeneralSettings();

			// save user connection settings
			SaveConnectionSettings();

			Trace.Unindent();
			Trace.TraceInformation("END-> Save User Detail");
		}

		public void Delete()
		{
			Trace.TraceInformation("START-> Delete User from EFT Server");
			Trace.Indent();
			Connect();
			try
			{
				if (LoadInterface())
				{
					// A missing user raises ApplicationException rather than being treated as
					// already removed.
					Connection.ISite.RemoveUser(UserName);
				}
				else
					throw new ApplicationException("User not found");
			}
			finally
			{

				Close();
			}

			Trace.Unindent();
			Trace.TraceInformation("END-> Delete User from EFT Server");
		}
	}

	/// <summary>
	/// Holds the server's three-state SFTPAdvBool as two flags, with Inherited taking precedence
	/// over Value when converting back.
	/// </summary>
	[Serializable]
	public struct EFTAdvBool
	{
		public bool Inherited;
		public bool Value;

		public EFTAdvBool(bool value, bool inherited )
		{
			
			this.Value = value;
			this.Inherited = inherited;
		}

		public void SetValue(bool value, bool inherited)
		{
			Inherited = inherited;
			Value = value;
		}

		public void SetValue(int value, bool inherited)
		{
			// Only 1 counts as true. 0, -1 or any other integer gives false.
			if (value == 1) Value = true; else Value = false;
			Inherited = inherited;
		}

		/// <summary>
		/// Returns the new value paired with this instance's previous Inherited, then stores the
		/// new pair. For example, on a fresh instance TransformValue(true, false) returns (true,
		/// false) and leaves the instance at (true, false).
		/// </summary>
		public EFTAdvBool TransformValue(bool value, bool inherited)
		{
			EFTAdvBool result = new EFTAdvBool();
			result.Value = value;
			result.Inherited = this.Inherited;
			Inherited = inherited;
			Value = value;
			return result;
		}

		/// <summary>
		/// (Value true, Inherited true) gives abInherited, (true, false) gives abTrue, and (false,
		/// false) gives abFalse.
		/// </summary>
		public SFTPAdvBool GetValue()
		{
			if (Inherited) return SFTPAdvBool.abInherited;
			if (Value) return SFTPAdvBool.abTrue;
			return SFTPAdvBool.abFalse;
		}
	}

}
