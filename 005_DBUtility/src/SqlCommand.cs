/*
 * Names SQL commands; GetTypedResource uses each member's name as a resource key, trying the
 * database type prefix first, so renaming a member changes its lookup.
 */
namespace DBUtility
{
  public enum SqlCommand
  {
    DBExists,
    TableExists,
    CreateVersionTable,
    InsertVersion,
    UpdateVersion,
    SelectVersion,
    TableHasRows
  }
}
