namespace OutlookAddIn {
  internal static class Assembly {
    private const string PATH_FILE_PREFIX = @"file:\";

    public static string AssemblyPath { get; private set; }

    static Assembly() {
      // CodeBase is a URI, and GetDirectoryName returns "file:\C:\dir", so the prefix is stripped
      // to leave "C:\dir".
      AssemblyPath = System.IO.Path.GetDirectoryName(GetExecutingAssembly().GetName().CodeBase);
      AssemblyPath = AssemblyPath.Replace(PATH_FILE_PREFIX, string.Empty);
    }

    public static System.Reflection.Assembly GetExecutingAssembly() =>
      System.Reflection.Assembly.GetExecutingAssembly();
  }
}
