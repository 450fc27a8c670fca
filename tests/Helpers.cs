using System.IO;
using System.Text;

namespace gob.Tests
{
  static class Helpers
  {
    /// <summary>
    /// A new document read from text-geometry lines, with the errors it reported
    /// </summary>
    public static GOBFile ReadText(string text, StringBuilder errs)
    {
      GOBFile f = new GOBFile();
      f.ReadTextStream(new StringReader(text), errs);
      return f;
    }

    /// <summary>
    /// Runs a step as on a machine whose numbers are written with a decimal comma
    /// </summary>
    public static void InCommaCulture(System.Action step)
    {
      System.Globalization.CultureInfo old = System.Threading.Thread.CurrentThread.CurrentCulture;
      System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
      try { step(); }
      finally { System.Threading.Thread.CurrentThread.CurrentCulture = old; }
    }

    public static string TempFile(string ext)
    {
      return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ext);
    }
  }
}
