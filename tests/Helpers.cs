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

    public static string TempFile(string ext)
    {
      return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ext);
    }
  }
}
