/*
 * Holds one set of add-in policy values and moves them between memory and an XML file. Every
 * property reads and writes its backing field under a single static lock shared by all instances,
 * so each single get or set is atomic but a sequence of them is not. The file-name constructor
 * fixes the on-disk path. Serialize writes a deep copy of the object there, and Deserialize reads
 * a fresh instance back and copies its values in through ApplySettings. Equality is split into
 * server-supplied values and locally kept values, and Equals needs both halves to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using System.Text;
using Encoding = System.Text.Encoding;
using OutlookAddIn.Util;
using Logger = OutlookAddIn.Log.Logger;

namespace OutlookAddIn.Settings
{
    /// <summary>
    /// Client policy settings
    /// </summary>
    [Serializable]
    public sealed class PolicySettings : IEquatable<IPolicySettings>, IPolicySettings
    {
        /// <summary>
        /// Static, so one lock guards the fields of every PolicySettings instance at once; objects
        /// used on different threads still contend with each other for it.
        /// </summary>
        private static readonly object _padlock = new object();

        /// <summary>
        /// Value set by the parameterless constructor, which is also what a deserialized file
        /// without this element ends up carrying.
        /// </summary>
        private const SERVER_UNAVAILABLE DEFAULT_SERVER_UNAVAILABLE_BEHAVIOR = SERVER_UNAVAILABLE.PROMPT;
        
        /// <summary>
        /// Written into SerializationVersion only by the file-name constructor. The parameterless
        /// constructor leaves an empty string, and the copy constructor takes the source's value.
        /// </summary>
        private const string SERIALIZATION_VERSION = "1.0";
        
        /// <summary>
        /// Buffer size in bytes handed to both FileStream constructors below.
        /// </summary>
        private const int SERIALIZATION_BUFFER_SIZE = 1024;

        private string  _serializationVersion;
        /// <summary>
        /// The copy constructor and ApplySettings assign the source's list rather than a new one,
        /// so the in-place Sort done by the comparison methods is seen through every object holding
        /// that list.
        /// </summary>
        private List<string> _apiVersion;
        private bool    _ssiEnabled;
        private string  _baseUrl;
        private string  _emailTemplateText;
        private string  _emailTemplateHtml;
        private string  _emailTemplateTextWithSecureMB;
        private string  _emailTemplateHtmlWithSecureMB;
        private bool    _authenticationRequired;
        private bool    _manageEmbeddedAttachments;
        private SECURE_MESSAGE_BODY_POLICY _secureMessageBody;
        private int _messageSizeLimitInMegabytes;
        private SERVER_UNAVAILABLE _serverUnavailableBehavior;
        private NOTIFICATION_FREQUENCY _notificationFrequency;
        private EXPIRATION_UNIT _expirationUnit;
        private int _expiration;

        /// <summary>
        /// Set only by the constructors and used in log messages and by the copy constructor; the
        /// file actually opened is PolicyPath.
        /// </summary>
        private readonly string _policyFileName;

        /// <summary>
        /// Serialization version used to update settings to new serialization versions
        /// </summary>
        public string SerializationVersion
        {
            // Each accessor holds the shared static lock for just the single read or write; the
            // same pattern repeats for every property below.
            get { lock (_padlock) { return _serializationVersion; } }
            set { lock (_padlock) { _serializationVersion = value; } }
        }

        /// <summary>
        /// Supported Rest API versions
        /// </summary>
        public List<string> ApiVersions
        {
            get { lock (_padlock) { return _apiVersion; } }
            set { lock (_padlock) { _apiVersion = value; } }
        }

        /// <summary>
        /// Is the ECP server single sign-in enabled
        /// </summary>
        public bool SsiEnabled
        {
            get { lock (_padlock) { return _ssiEnabled; } }
            set { lock (_padlock) { _ssiEnabled = value; } }
        }

        /// <summary>
        /// Base URL
        /// </summary>
        public string BaseUrl
        {
            get { lock (_padlock) { return _baseUrl; } }
            set { lock (_padlock) { _baseUrl = value; } }
        }

        /// <summary>
        /// Email template, text format (http://server/pae/[Code])
        /// </summary>
        public string EmailTemplateText
        {
            get { lock (_padlock) { return _emailTemplateText; } }
            set { lock (_padlock) { _emailTemplateText = value; } }
        }

        /// <summary>
        /// Email template, html format (http://server/pae/[Code])
        /// </summary>
        public string EmailTemplateHtml
        {
            get { lock (_padlock) { return _emailTemplateHtml; } }
            set { lock (_padlock) { _emailTemplateHtml = value; } }
        }

        /// <summary>
        /// Email template, text format with secure message body (http://server/pae/secmsgbody/[Code])
        /// </summary>
        public string EmailTemplateTextWithSecureMB
        {
            get { lock (_padlock) { return _emailTemplateTextWithSecureMB; } }
            set { lock (_padlock) { _emailTemplateTextWithSecureMB = value; } }
        }

        /// <summary>
        /// Email template, html format with secure message body (http://server/pae/secmsgbody/[Code])
        /// </summary>
        public string EmailTemplateHtmlWithSecureMB
        {
            get { lock (_padlock) { return _emailTemplateHtmlWithSecureMB; } }
            set { lock (_padlock) { _emailTemplateHtmlWithSecureMB = value; } }
        }

        /// <summary>
        /// Authentication required
        /// </summary>
        public bool AuthenticationRequired
        {
            get { lock (_padlock) { return _authenticationRequired; } }
            set { lock (_padlock) { _authenticationRequired = value; } }
        }

        /// <summary>
        /// Manage embedded attachments
        /// </summary>
        public bool ManageEmbeddedAttachments
        {
            get { lock (_padlock) { return _manageEmbeddedAttachments; } }
            set { lock (_padlock) { _manageEmbeddedAttachments = value; } }
        }

        /// <summary>
        /// Secure message body
        /// </summary>
        public SECURE_MESSAGE_BODY_POLICY SecureMessageBody
        {
            get { lock (_padlock) { return _secureMessageBody; } }
            set { lock (_padlock) { _secureMessageBody = value; } }
        }

        /// <summary>
        /// Message size limit
        /// </summary>
        public int MessageSizeLimitInMegabytes
        {
            get { lock (_padlock) { return _messageSizeLimitInMegabytes; } }
            set { lock (_padlock) { _messageSizeLimitInMegabytes = value; } }
        }

        /// <summary>
        /// Server unavailable behavior
        /// </summary>
        public SERVER_UNAVAILABLE ServerUnavailableBehavior
        {
            get { lock (_padlock) { return _serverUnavailableBehavior; } }
            set { lock (_padlock) { _serverUnavailableBehavior = value; } }
        }

        /// <summary>
        /// Notification frequency
        /// </summary>
        public NOTIFICATION_FREQUENCY NotificationFrequency
        {
            get { lock (_padlock) { return _notificationFrequency; } }
            set { lock (_padlock) { _notificationFrequency = value; } }
        }

        /// <summary>
        /// Expiration unit
        /// </summary>
        public EXPIRATION_UNIT ExpirationUnit
        {
            get { lock (_padlock) { return _expirationUnit; } }
            set { lock (_padlock) { _expirationUnit = value; } }
        }

        /// <summary>
        /// Expiration
        /// </summary>
        public int Expiration
        {
            get { lock (_padlock) { return _expiration; } }
            set { lock (_padlock) { _expiration = value; } }
        }

        /// <summary>
        /// Path to the policy on disk
        /// </summary>
        [XmlIgnore]
        public string PolicyPath { get; private set; }

        #region Construction

        /// <summary>
        /// Default constructor
        /// </summary>
        public PolicySettings()
        {
            // Defaults for a settings object not tied to a file: empty strings rather than nulls,
            // an empty version list, embedded attachments managed, message body left to the user,
            // and expiration MAX_ALLOWED with a zero count. XmlSerializer also creates instances
            // through this constructor, so these are the values for any element a file omits.
            _policyFileName                  = string.Empty;
             SerializationVersion            = string.Empty;
             ApiVersions                     = new List<string>();
             SsiEnabled                      = false;
             BaseUrl                         = string.Empty;
             EmailTemplateText               = string.Empty;
             EmailTemplateHtml               = string.Empty;
             EmailTemplateTextWithSecureMB   = string.Empty;
             EmailTemplateHtmlWithSecureMB   = string.Empty;
             AuthenticationRequired          = false;
             ManageEmbeddedAttachments       = true;
             SecureMessageBody               = SECURE_MESSAGE_BODY_POLICY.LET_USER_CHOOSE;
             MessageSizeLimitInMegabytes     = 0;
             ServerUnavailableBehavior       = PolicySettings.DEFAULT_SERVER_UNAVAILABLE_BEHAVIOR;
             NotificationFrequency           = NOTIFICATION_FREQUENCY.IMMEDIATELY;
             ExpirationUnit                  = EXPIRATION_UNIT.MAX_ALLOWED;
             Expiration                      = 0;
             PolicyPath                      = string.Empty;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pPolicyFileName">Policy file name</param>
        public PolicySettings(string pPolicyFileName) : this()
        {
            // Runs after the parameterless constructor, so every other field keeps its default
            // until Deserialize is called. For example, UserPolicy.xml resolves to the assembly
            // path, then the config directory name, then that file name.
            _policyFileName                  = pPolicyFileName;
            SerializationVersion             = SERIALIZATION_VERSION;
            PolicyPath                       = Path.Combine(Assembly.AssemblyPath, AddinSettings.ConfigDirName, pPolicyFileName);
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="pPolicySettings">Other policy settings object</param>
        public PolicySettings( IPolicySettings pPolicySettings )
        {
            // This constructor does not chain to the parameterless one. ApplySettings fills the
            // policy values, and the lines below set them again together with the fields
            // ApplySettings leaves out: the file name, the version and the path.
            ApplySettings( pPolicySettings );

            // The argument must be a PolicySettings. For any other IPolicySettings the as-cast
            // gives null, and reading the field throws NullReferenceException.
            _policyFileName                  = ( pPolicySettings as PolicySettings )._policyFileName;
            SerializationVersion            = pPolicySettings.SerializationVersion;
            // The list reference is shared with the source, not copied.
            ApiVersions                     = pPolicySettings.ApiVersions;

            SsiEnabled                      = pPolicySettings.SsiEnabled;
            BaseUrl                         = pPolicySettings.BaseUrl;
            EmailTemplateText               = pPolicySettings.EmailTemplateText;
            EmailTemplateHtml               = pPolicySettings.EmailTemplateHtml;
            EmailTemplateTextWithSecureMB   = pPolicySettings.EmailTemplateTextWithSecureMB;
            EmailTemplateHtmlWithSecureMB   = pPolicySettings.EmailTemplateHtmlWithSecureMB;
            AuthenticationRequired          = pPolicySettings.AuthenticationRequired;
            ManageEmbeddedAttachments       = pPolicySettings.ManageEmbeddedAttachments;
            SecureMessageBody               = pPolicySettings.SecureMessageBody;
            MessageSizeLimitInMegabytes     = pPolicySettings.MessageSizeLimitInMegabytes;
            ServerUnavailableBehavior       = pPolicySettings.ServerUnavailableBehavior;
            NotificationFrequency           = pPolicySettings.NotificationFrequency;
            ExpirationUnit                  = pPolicySettings.ExpirationUnit;
            Expiration                      = pPolicySettings.Expiration;
            // Taking the source's path means Serialize on the copy writes to the same file the
            // source reads from.
            PolicyPath                      = pPolicySettings.PolicyPath;
        }

        /// <summary>
        /// Applies supplied settings
        /// </summary>
        public void ApplySettings( IPolicySettings pPolicySettings )
        {
            // Copies every policy value but leaves this object's file name, SerializationVersion
            // and PolicyPath untouched. This lets Deserialize load a file's contents without
            // losing where this object reads and writes.
            ApiVersions                     = pPolicySettings.ApiVersions;

            SsiEnabled                      = pPolicySettings.SsiEnabled;
            BaseUrl                         = pPolicySettings.BaseUrl;
            EmailTemplateText               = pPolicySettings.EmailTemplateText;
            EmailTemplateHtml               = pPolicySettings.EmailTemplateHtml;
            EmailTemplateTextWithSecureMB   = pPolicySettings.EmailTemplateTextWithSecureMB;
            EmailTemplateHtmlWithSecureMB   = pPolicySettings.EmailTemplateHtmlWithSecureMB;
            AuthenticationRequired          = pPolicySettings.AuthenticationRequired;
            ManageEmbeddedAttachments       = pPolicySettings.ManageEmbeddedAttachments;
            SecureMessageBody               = pPolicySettings.SecureMessageBody;
            MessageSizeLimitInMegabytes     = pPolicySettings.MessageSizeLimitInMegabytes;
            ServerUnavailableBehavior       = pPolicySettings.ServerUnavailableBehavior;
            NotificationFrequency           = pPolicySettings.NotificationFrequency;
            ExpirationUnit                  = pPolicySettings.ExpirationUnit;
            Expiration                      = pPolicySettings.Expiration;
        }

        /// <summary>
        /// Checks if the policy file exists
        /// </summary>
        /// <returns>'true' if the policy file exists</returns>
        public bool PolicyFileExists()
        {
            // Also false when the path is empty, as it is for objects built with the parameterless
            // constructor.
            return File.Exists( PolicyPath );
        }
        #endregion Construction 

        #region IEquatable<IPolicySettings> Members

        /// <summary>
        /// Checks whether object is equal to current object
        /// </summary>
        /// <returns>'true' if object is equal</returns>
        public override bool Equals( object pObj ) 
        { 
            // A non-PolicySettings argument becomes null through the as-cast, and both match
            // methods return false for null, so the result is false.
            return Equals( pObj as PolicySettings ); 
        }

        /// <summary>
        /// Checks whether settings are equal to current
        /// </summary>
        /// <param name="pPolicySettings">Policy settings</param>
        /// <returns>'true' if settings are equal</returns>
        public bool Equals( IPolicySettings pPolicySettings )
        {
            // Both halves are always evaluated, and each one sorts the ApiVersions lists of both
            // objects in place, so calling Equals reorders those lists.
            bool serverSettingsMatch = ServerSettingsMatch( pPolicySettings );

            // verify if settings used to build package have changed
            bool nonServerSettingsMatch = NonServerSettingsMatch( pPolicySettings );

            return ( serverSettingsMatch && nonServerSettingsMatch );
        }

        /// <summary>
        /// Default hash code
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Verifies whether settings that are NOT coming from the server (i.e., from UserPolicy.xml),
        /// match this object's current settings
        /// </summary>
        /// <param name="pPolicySettings">Policy settings</param>
        /// <returns>'true' if settings match</returns>
        public bool NonServerSettingsMatch( IPolicySettings pPolicySettings )
        {
            // After the null, same-reference and runtime-type checks, only
            // ManageEmbeddedAttachments, ServerUnavailableBehavior and NotificationFrequency
            // decide the result.
            if( pPolicySettings == null )
                return false;

            if( Object.ReferenceEquals( this, pPolicySettings ) )
                return true;

            if( GetType() != pPolicySettings.GetType() )
                return false;

            ApiVersions.Sort();
            pPolicySettings.ApiVersions.Sort();

            if( ManageEmbeddedAttachments != pPolicySettings.ManageEmbeddedAttachments )
                return false;

            if( ServerUnavailableBehavior != pPolicySettings.ServerUnavailableBehavior )
                return false;

            if( NotificationFrequency != pPolicySettings.NotificationFrequency )
                return false;

            return true;
        }

        /// <summary>
        /// Checks whether server-only related policy settings are equal to current
        /// </summary>
        /// <param name="pPolicySettings">Policy settings</param>
        /// <returns>'true' if server-only related settings are equal</returns>
        public bool ServerSettingsMatch( IPolicySettings pPolicySettings )
        {
            if (pPolicySettings == null)
                return false;

            if (Object.ReferenceEquals(this, pPolicySettings))
                return true;

            if (GetType() != pPolicySettings.GetType())
                return false;

            // Sorting both lists in place makes the comparison ignore order: {"b","a"} against
            // {"a","b"} sorts to equal sequences and passes, while lists of different length or
            // content fail SequenceEqual.
            ApiVersions.Sort();
            pPolicySettings.ApiVersions.Sort();
            
            if (ApiVersions.SequenceEqual(pPolicySettings.ApiVersions) == false)
                return false;

            if ( SsiEnabled != pPolicySettings.SsiEnabled )
                return false;

            // String comparisons use ==, which is ordinal and case-sensitive, so a base URL or
            // template differing only in letter case counts as changed.
            if ( BaseUrl != pPolicySettings.BaseUrl )
                return false;

            if ( EmailTemplateText != pPolicySettings.EmailTemplateText )
                return false;

            if ( EmailTemplateHtml != pPolicySettings.EmailTemplateHtml )
                return false;

            if ( EmailTemplateTextWithSecureMB != pPolicySettings.EmailTemplateTextWithSecureMB )
                return false;

            if ( EmailTemplateHtmlWithSecureMB != pPolicySettings.EmailTemplateHtmlWithSecureMB )
                return false;

            if ( AuthenticationRequired != pPolicySettings.AuthenticationRequired )
                return false;

            if ( SecureMessageBody != pPolicySettings.SecureMessageBody )
                return false;

            if ( MessageSizeLimitInMegabytes != pPolicySettings.MessageSizeLimitInMegabytes )
                return false;

            // Unit and count are compared as a raw pair, not converted to a duration, so the same
            // span written in two different units still counts as different.
            if (ExpirationUnit != pPolicySettings.ExpirationUnit)
                return false;

            if (Expiration != pPolicySettings.Expiration)
                return false;

            // Reached only when every listed value agrees; SerializationVersion, PolicyPath and
            // the file name play no part in either match method.
            return true;
        }
        #endregion IEquatable<IPolicySettings> Members

        /// <summary>
        /// Serializes settings to file
        /// </summary>
        public void Serialize()
        {
            try
            {
                // Creates the config directory on first save, so the FileStream below can open a
                // file inside it.
                IOUtils.CreateParentDirectoryIfNotExists( PolicyPath );

                // FileMode.Create replaces any existing file from zero length. FileShare.None
                // keeps other handles, including a concurrent Deserialize, from opening the file
                // until this stream is disposed.
                using( FileStream fs = new FileStream( PolicyPath, 
                                                        FileMode.Create, 
                                                        FileAccess.ReadWrite, 
                                                        FileShare.None, 
                                                        SERIALIZATION_BUFFER_SIZE, 
                                                        false ) )
                {
                    // Writes the public read/write properties as XML elements. PolicyPath is
                    // skipped because of its XmlIgnore attribute, so a file never records its own
                    // location.
                    XmlSerializer xs  = new XmlSerializer( typeof( PolicySettings ) );
                    XmlTextWriter xtr = new XmlTextWriter( fs, Encoding.UTF8 );

                    // do a deep copy to ensure items are copied so that serialization not validation occurs
                    PolicySettings settings = ClassUtils.DeepCopy(this);

                    xs.Serialize( xtr, settings ); 
                }
            }
            catch( Exception ex )
            {
                // Any failure, from directory creation through writing, is logged with the file
                // name and swallowed; the method returns nothing, so callers get no signal that
                // the file was not written.
                Logger.Log.Error( string.Format( "Serializing policy to file {0}", _policyFileName ), ex );
            }
        }

        /// <summary>
        /// Deserializes settings from file
        /// </summary>
        public bool Deserialize()
        {
            try
            {
                // A missing file is not an error: it is logged at debug level, the object keeps
                // its current values, and the method returns false.
                if ( File.Exists( PolicyPath ) )
                {
                    // FileShare.Read lets other readers open the file at the same time but blocks
                    // a writer until this stream is closed.
                    using (FileStream fs = new FileStream(PolicyPath, 
                                                            FileMode.Open, 
                                                            FileAccess.Read, 
                                                            FileShare.Read, 
                                                            SERIALIZATION_BUFFER_SIZE,
                                                            false ) 
                    )
                    {
                        XmlSerializer xs = new XmlSerializer(typeof(PolicySettings));
                        // The serializer builds a new instance through the parameterless
                        // constructor and sets only the elements present in the XML. Any value the
                        // file omits therefore arrives as that constructor's default, not as this
                        // object's current value.
                        PolicySettings policy = (PolicySettings)xs.Deserialize(fs);

                        // Only SerializationVersion and the policy values are taken. ApplySettings
                        // keeps this object's file name and PolicyPath, and the new instance's
                        // empty path is discarded.
                        SerializationVersion = policy.SerializationVersion;
                        ApplySettings( policy );
                    }

                    // True only after the file was read and its values applied.
                    return true;
                }
                else
                    Logger.Log.Debug( string.Format( "Couldn't deserialize policy, file {0} not present", _policyFileName ) );
            }
            catch( Exception ex )
            {
                // Malformed XML or an I/O error is logged and swallowed. Because ApplySettings
                // runs last, an exception while reading leaves this object's values unchanged, and
                // false is returned.
                Logger.Log.Error( string.Format( "Policy deserialization from file {0}", _policyFileName ), ex );
            }

            return false;
        }
    }
}
