/*
 * Each value equals an Outlook major version number rather than an ordinal. UNKNOWN_VERSION is
 * zero, the default for an unset field.
 */
namespace OutlookAddIn.Entity
{ 
    public enum OUTLOOK_VERSION
    {
        // Supports Outlook Major Versions ONLY!!
        UNKNOWN_VERSION = 0,
        OUTLOOK_2003 = 11,
        OUTLOOK_2007 = 12,
        OUTLOOK_2010 = 14,
        OUTLOOK_2013 = 15,
        OUTLOOK_2016 = 16
    }
}
