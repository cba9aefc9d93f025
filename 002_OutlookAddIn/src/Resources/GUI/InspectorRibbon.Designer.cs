namespace OutlookAddIn.Resources.GUI {
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  internal class InspectorRibbon {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal InspectorRibbon() {
    }
    
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager {
      get {
        if (object.ReferenceEquals(resourceMan, null)) {
          global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("OutlookAddIn.Resources.GUI.InspectorRibbon", typeof(InspectorRibbon).Assembly);
          resourceMan = temp;
        }
        return resourceMan;
      }
    }
    
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo Culture {
      get {
        return resourceCulture;
      }
      set {
        resourceCulture = value;
      }
    }
    
    internal static string ButtonAttachFileScreenTip {
      get {
        return ResourceManager.GetString("ButtonAttachFileScreenTip", resourceCulture);
      }
    }
    
    internal static string ButtonAttachFileSuperTip {
      get {
        return ResourceManager.GetString("ButtonAttachFileSuperTip", resourceCulture);
      }
    }
    
    internal static string ButtonDisabledSuperTip {
      get {
        return ResourceManager.GetString("ButtonDisabledSuperTip", resourceCulture);
      }
    }
    
    internal static string ButtonSendOptionsScreenTip {
      get {
        return ResourceManager.GetString("ButtonSendOptionsScreenTip", resourceCulture);
      }
    }
    
    internal static string ButtonSendOptionsSuperTip {
      get {
        return ResourceManager.GetString("ButtonSendOptionsSuperTip", resourceCulture);
      }
    }
    
    internal static string CheckboxIncludeReplyLinkAlwaysScreenTip {
      get {
        return ResourceManager.GetString("CheckboxIncludeReplyLinkAlwaysScreenTip", resourceCulture);
      }
    }
    
    internal static string CheckboxIncludeReplyLinkAlwaysSuperTip {
      get {
        return ResourceManager.GetString("CheckboxIncludeReplyLinkAlwaysSuperTip", resourceCulture);
      }
    }
    
    internal static string CheckboxIncludeReplyLinkWhenManagedScreenTip {
      get {
        return ResourceManager.GetString("CheckboxIncludeReplyLinkWhenManagedScreenTip", resourceCulture);
      }
    }
    
    internal static string CheckboxIncludeReplyLinkWhenManagedSuperTip {
      get {
        return ResourceManager.GetString("CheckboxIncludeReplyLinkWhenManagedSuperTip", resourceCulture);
      }
    }
    
    internal static string LabelAttachFile {
      get {
        return ResourceManager.GetString("LabelAttachFile", resourceCulture);
      }
    }
    
    internal static string LabelAuthentication {
      get {
        return ResourceManager.GetString("LabelAuthentication", resourceCulture);
      }
    }
    
    internal static string LabelAuthenticationNone {
      get {
        return ResourceManager.GetString("LabelAuthenticationNone", resourceCulture);
      }
    }
    
    internal static string LabelAuthenticationRequired {
      get {
        return ResourceManager.GetString("LabelAuthenticationRequired", resourceCulture);
      }
    }
    
    internal static string LabelCheckboxIncludeReplyLinkAlways {
      get {
        return ResourceManager.GetString("LabelCheckboxIncludeReplyLinkAlways", resourceCulture);
      }
    }
    
    internal static string LabelCheckboxIncludeReplyLinkWhenManaged {
      get {
        return ResourceManager.GetString("LabelCheckboxIncludeReplyLinkWhenManaged", resourceCulture);
      }
    }
    
    internal static string LabelExpireFileLinks {
      get {
        return ResourceManager.GetString("LabelExpireFileLinks", resourceCulture);
      }
    }
    
    internal static string LabelExpireImmediately {
      get {
        return ResourceManager.GetString("LabelExpireImmediately", resourceCulture);
      }
    }
    
    internal static string LabelExpireInDay {
      get {
        return ResourceManager.GetString("LabelExpireInDay", resourceCulture);
      }
    }
    
    internal static string LabelExpireInHour {
      get {
        return ResourceManager.GetString("LabelExpireInHour", resourceCulture);
      }
    }
    
    internal static string LabelExpireInMinute {
      get {
        return ResourceManager.GetString("LabelExpireInMinute", resourceCulture);
      }
    }
    
    internal static string LabelExpireInMonth {
      get {
        return ResourceManager.GetString("LabelExpireInMonth", resourceCulture);
      }
    }
    
    internal static string LabelExpireInServerTime {
      get {
        return ResourceManager.GetString("LabelExpireInServerTime", resourceCulture);
      }
    }
    
    internal static string LabelExpireInWeek {
      get {
        return ResourceManager.GetString("LabelExpireInWeek", resourceCulture);
      }
    }
    
    internal static string LabelExpireInYear {
      get {
        return ResourceManager.GetString("LabelExpireInYear", resourceCulture);
      }
    }
    
    internal static string LabelNotifications {
      get {
        return ResourceManager.GetString("LabelNotifications", resourceCulture);
      }
    }
    
    internal static string LabelNotificationsDailyDigest {
      get {
        return ResourceManager.GetString("LabelNotificationsDailyDigest", resourceCulture);
      }
    }
    
    internal static string LabelNotificationsImmediately {
      get {
        return ResourceManager.GetString("LabelNotificationsImmediately", resourceCulture);
      }
    }
    
    internal static string LabelNotificationsNone {
      get {
        return ResourceManager.GetString("LabelNotificationsNone", resourceCulture);
      }
    }

    internal static string LabelRibbonGroup {
        get {
            return ResourceManager.GetString("LabelRibbonGroup", resourceCulture);
        }
    }

    internal static string LabelSendOptions {
      get {
        return ResourceManager.GetString("LabelSendOptions", resourceCulture);
      }
    }
    
    internal static string LabelToggleButtonIncludeReplyLink {
      get {
        return ResourceManager.GetString("LabelToggleButtonIncludeReplyLink", resourceCulture);
      }
    }
    
    internal static string LabelToggleButtonSendSecure {
      get {
        return ResourceManager.GetString("LabelToggleButtonSendSecure", resourceCulture);
      }
    }
    
    internal static string MenuAuthenticationScreenTip {
      get {
        return ResourceManager.GetString("MenuAuthenticationScreenTip", resourceCulture);
      }
    }
    
    internal static string MenuAuthenticationSuperTip {
      get {
        return ResourceManager.GetString("MenuAuthenticationSuperTip", resourceCulture);
      }
    }
    
    internal static string MenuExpireFileLinksScreenTip {
      get {
        return ResourceManager.GetString("MenuExpireFileLinksScreenTip", resourceCulture);
      }
    }
    
    internal static string MenuExpireFileLinksSuperTip {
      get {
        return ResourceManager.GetString("MenuExpireFileLinksSuperTip", resourceCulture);
      }
    }
    
    internal static string MenuNotificationsScreenTip {
      get {
        return ResourceManager.GetString("MenuNotificationsScreenTip", resourceCulture);
      }
    }
    
    internal static string MenuNotificationsSuperTip {
      get {
        return ResourceManager.GetString("MenuNotificationsSuperTip", resourceCulture);
      }
    }
    
    internal static string ToggleButtonIncludeReplyLinkScreenTip {
      get {
        return ResourceManager.GetString("ToggleButtonIncludeReplyLinkScreenTip", resourceCulture);
      }
    }
    
    internal static string ToggleButtonIncludeReplyLinkSuperTip {
      get {
        return ResourceManager.GetString("ToggleButtonIncludeReplyLinkSuperTip", resourceCulture);
      }
    }
    
    internal static string ToggleButtonSendSecureScreenTip {
      get {
        return ResourceManager.GetString("ToggleButtonSendSecureScreenTip", resourceCulture);
      }
    }
    
    internal static string ToggleButtonSendSecureSuperTip {
      get {
        return ResourceManager.GetString("ToggleButtonSendSecureSuperTip", resourceCulture);
      }
    }
  }
}
