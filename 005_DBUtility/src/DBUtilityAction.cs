namespace DBUtility
{
  /// <summary>
  /// Enumerates the member to identify the scenario host action currently issued.
  /// </summary>
  public enum DBUtilityAction
  {
    /// <summary>
    /// The default value, meaning no action has been chosen.
    /// </summary>
    None,
    CheckVersion,
    UpgradeSchema,
    UpgradeScript,
    CreateScript,
    UpgradePreview,
    RefreshFactTables,
    CleanSchema
  }
}
