namespace OutlookAddIn {
  internal static class Assembly {
    private const string PATH_FILE_PREFIX = @"file:\";

    public static string AssemblyPath { get; private set; }

    static Assembly() {
      // CodeBase is a URI ("file:///C:/dir/a.dll", or "file:///dir/a.dll" under Mono); its local
      // path gives the folder in both forms.
      AssemblyPath = System.IO.Path.GetDirectoryName(new System.Uri(GetExecutingAssembly().GetName().CodeBase).LocalPath);
      AssemblyPath = AssemblyPath.Replace(PATH_FILE_PREFIX, string.Empty);
    }

    public static System.Reflection.Assembly GetExecutingAssembly() =>
      System.Reflection.Assembly.GetExecutingAssembly();
  }
}
