/*
 * Tracks how many transactions have been used and decides whether the product may still be used.
 * RegistrationType reads a registry value to tell full registration from trial, and
 * IsVersionExpired compares the in-memory count with MAXTRANS. Initiate loads the count from
 * DataFile into CurrentTransactions. DecreaseTotalTransaction increments it and can write it back
 * through SaveState. DataFile must be set before Initiate or SaveState runs. All state is static
 * and shared across the process.
 */
using System;
using System.Text;
using System.IO;
using Microsoft.Win32;
using CaldaVel.EFTAdhoc.Common;

namespace CaldaVel.EFTAdhoc.Services
{
    public static class Registration
    {
        public enum RegType
        {
            REG_TRIAL = 1,
            REG_EXPIRED = 2,
            REG_FULL = 3
        }

        /// <summary>
        /// Trial limit. Initiate clamps the loaded count to 0..MAXTRANS, but later increments can
        /// push it higher.
        /// </summary>
        public const int MAXTRANS = 10;
        public static int CurrentTransactions = 0;
        public static string DataFile;

        /// <summary>
        /// Example: a count of 7 leaves 3. A count of 12 gives -2.
        /// </summary>
        public static int RemainingTransactions
        {
            get
            {
                return MAXTRANS - CurrentTransactions;
            }
        }

        /// <summary>
        /// A trial expires once the remaining count reaches 0 or drops below it. REG_EXPIRED always
        /// counts as expired, and full registration never does.
        /// </summary>
        public static bool IsVersionExpired()
        {
            if (RegistrationType == RegType.REG_TRIAL)
            {
                if (RemainingTransactions > 0)
                    return false;
                else
                    return true;
            }
            else if (RegistrationType == RegType.REG_EXPIRED)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads REGISTERED from the .DEFAULT user hive each time it is accessed. A value of 1
        /// means full registration. Any other number, a missing value (Convert.ToInt32(null) is 0)
        /// or a missing key means trial. A non-numeric value throws, and that is rethrown as
        /// "Installation broken".
        /// </summary>
        public static RegType RegistrationType
        {
            get
            {
                try
                {
                    RegistryKey Key = Registry.Users.OpenSubKey(".DEFAULT\\Software\\CALDAVEL\\GSATM");
                    if (null != Key)
                    {
                        if (Convert.ToInt32(Key.GetValue("REGISTERED")) == 1)
                        {
                            Key.Close();
                            return RegType.REG_FULL;
                        }
                        else
                        {
                            Key.Close();
                            return RegType.REG_TRIAL;
                        }
                    }
                    else
                    {
                        return RegType.REG_TRIAL;
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Installation broken.  Please reinstall or contact support....", ex);
                }
            }
        }

        /// <summary>
        /// Increments CurrentTransactions for non-full registrations, which lowers
        /// RemainingTransactions by one. SaveState catches its own errors, so a failed persist is
        /// only logged. A registry failure is wrapped as ApplicationException 10009.
        /// </summary>
        public static void DecreaseTotalTransaction(bool persist)
        {
            try
            {
                if (RegistrationType != RegType.REG_FULL)
                {
                    CurrentTransactions++;
                    if (persist)
                    {
                        SaveState();
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalFunction.Log(String.Format("Error: {0} \n\n\n StackTrace: {1}", ex.Message, ex.StackTrace), LogLevelTypes.Error);
                throw new ApplicationException("An Internal error has occurred. Error Code 10009", ex);
            }
        }

        /// <summary>
        /// On first run, creates the directory and a file holding the encoded "0". It then reads
        /// the file, decodes it and parses the count. An unparsable value becomes 0, and an
        /// out-of-range value is clamped. Example: a decoded 15 becomes 10. Errors are logged and
        /// leave CurrentTransactions unchanged.
        /// </summary>
        public static void Initiate()
        {
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(DataFile)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(DataFile));
                }

                if (!File.Exists(DataFile))
                {
                    FileStream fs = new FileStream(DataFile, FileMode.Create, FileAccess.Write, FileShare.None);
                    string encodedData = GlobalFunction.Encode64("0");
                    byte[] bytes = System.Text.Encoding.ASCII.GetBytes(encodedData);
                    fs.Write(bytes, 0, bytes.Length);
                    fs.Flush();
                    fs.Close();
                }

                // Reads at most 64 bytes. The buffer starts zero-filled, so a shorter file leaves
                // trailing NULs, which TrimEnd removes before decoding.
                int bytesToRead = 64;
                byte[] transactionsByte = new byte[bytesToRead];
                FileStream filesteram = new FileStream(DataFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                filesteram.Read(transactionsByte, 0, bytesToRead);
                filesteram.Close();
                int ctrans;

                if (Int32.TryParse(GlobalFunction.Decode64(System.Text.Encoding.ASCII.GetString(transactionsByte).TrimEnd('\0')), out ctrans))
                {
                    if (ctrans < 0) ctrans = 0;
                    if (ctrans > MAXTRANS) ctrans = MAXTRANS;
                }
                else
                {
                    ctrans = 0;
                }

                CurrentTransactions = ctrans;
            }
            catch (Exception ex)
            {
                GlobalFunction.Log(
                    String.Format("Could not persist application transaction count to file:\n{0}\n{1}\n", ex.ToString(), ex.StackTrace),
                    LogLevelTypes.Error
                );
            }
        }

        /// <summary>
        /// FileMode.Create truncates the file, so it holds only the latest encoded count. Failures
        /// are logged, not thrown.
        /// </summary>
        public static void SaveState()
        {
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(DataFile)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(DataFile));
                }

                FileStream fs = new FileStream(DataFile, FileMode.Create, FileAccess.Write, FileShare.None);
                string encodedData = GlobalFunction.Encode64(CurrentTransactions.ToString());
                byte[] bytes = System.Text.Encoding.ASCII.GetBytes(encodedData);
                fs.Write(bytes, 0, bytes.Length);
                fs.Flush();
                fs.Close();
            }
            catch (Exception ex)
            {
                GlobalFunction.Log(
                    String.Format("Could not persist application transaction count to file:\n{0}\n{1}\n", ex.ToString(), ex.StackTrace),
                    LogLevelTypes.Error
                );
            }
        }
    }
}
