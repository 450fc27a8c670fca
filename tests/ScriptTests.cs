/*
 * Runs JScript and VB code through JScriptHost and VBScriptHost against a document that scripts
 * reach as doc. Compile errors are logged to ThisApplication.TextLogger with the line number
 * within the script. Further tests cover ScriptTabView switching the document type by language,
 * regex Find and Replace in FindDialog, unindenting in TextEdit, and reading back a TextStyle
 * font.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace gob.Tests
{
  public class ScriptTests
  {
    static GOBFile NewDoc()
    {
      // A fresh ListBox logger means Items[0] is this test's first message.
      ThisApplication.TextLogger = new ListBox();
      GOBFile f = new GOBFile();
      f.NewFile();
      return f;
    }

    static bool RunJScript(GOBFile f, string text)
    {
      // The Ticks suffix gives each Initialise call a different name. ScriptHeader is put before
      // the script's own text.
      JScriptHost.Initialise("gob://scripts.example/JScriptHost" + DateTime.Now.Ticks, "gob");
      JScriptHost.Instance.ScriptHeader = "import System;\r\nimport gob;\r\nimport System.Drawing;\r\nimport Geom;\r\nvar PI = Math.PI;\r\n";
      JScriptHost.Instance.AddReference("System.Drawing.dll");
      JScriptHost.Instance.CurrentGOB = f;
      // AddScript returns false when compiling fails, and the script is then not run.
      if (!JScriptHost.Instance.AddScript(text)) return false;
      JScriptHost.Instance.RunScript();
      return true;
    }

    static bool RunVBScript(GOBFile f, string text)
    {
      VBScriptHost.Initialise("gob://scripts.example/VBScriptHostEngine" + DateTime.Now.Ticks, "gob");
      VBScriptHost.Instance.ScriptHeader = "option strict off\r\nImports System\r\nImports gob\r\nImports System.Drawing\r\nImports Geom\r\n";
      VBScriptHost.Instance.AddReference("System.Drawing.dll");
      VBScriptHost.Instance.CurrentGOB = f;
      if (!VBScriptHost.Instance.AddScript(text)) return false;
      VBScriptHost.Instance.RunScript();
      return true;
    }

    [Fact]
    public void JavascriptAddsShapesToTheDocument()
    {
      GOBFile f = NewDoc();
      Assert.True(RunJScript(f, "var r = 2 * PI;\ndoc.Add(new GOBCircle(new Point3F(1, 2, 0), r));\ndoc.Add(new GOBLine(new Point3F(0,0,0), new Point3F(5,5,0)));"));
      Assert.Equal(2, f.ActiveLayer.Primitives.Count);
      // The circle's second argument is a radius: 2π becomes a diameter of 4π.
      Assert.Equal((float)(4 * Math.PI), ((GOBCircle)f.ActiveLayer.Primitives[0]).Diameter, 4);
    }

    [Fact]
    public void JavascriptSyntaxErrorIsLoggedWithTheScriptsLine()
    {
      GOBFile f = NewDoc();
      Assert.False(RunJScript(f, "var a = 1;\nvar b = ;"));
      // The error is on the script's second line and is reported as Line=2, even though the header
      // lines come first.
      Assert.StartsWith("Line=2 - ", (string)ThisApplication.TextLogger.Items[0]);
    }

    [Fact]
    public void VBScriptAddsShapesToTheDocument()
    {
      GOBFile f = NewDoc();
      Assert.True(RunVBScript(f, "Sub main()\r\n  doc.Add(new GOBCircle(new Point3F(1, 2, 0), PI))\r\nEnd Sub"));
      // Here the radius is PI, so the diameter is 2π.
      Assert.Equal((float)(2 * Math.PI), ((GOBCircle)f.ActiveLayer.Primitives[0]).Diameter, 4);
    }

    [Fact]
    public void VBScriptErrorIsLoggedWithTheScriptsLine()
    {
      GOBFile f = NewDoc();
      // The call is left open on the second line.
      Assert.False(RunVBScript(f, "Sub main()\r\n  doc.Add(\r\nEnd Sub"));
      Assert.StartsWith("Line=2 - ", (string)ThisApplication.TextLogger.Items[0]);
    }

    [Fact]
    public void TextGeometryRunAfterAGCodeTabGoesIntoAPlainDocument()
    {
      using (MainForm form = new MainForm())
      using (ScriptTabView scripts = new ScriptTabView())
      {
        scripts.GeometryView = form.GeometryView;
        scripts.GOBTree = form.GOBTree;
        scripts.NewScript(ScriptLanguages.GCode).Text = "G00 X0 Y0\nG01 X10 Y0\n";
        // Compiling a GCode tab replaces the view's document with a GCodeGOBFile, and a later
        // Geometry tab replaces it again with a plain GOBFile.
        scripts.Compile();
        Assert.IsType<GCodeGOBFile>(form.GeometryView.GOBFile);
        // as if saved, so that no prompt is shown
        form.GeometryView.GOBFile.Modified = false;
        scripts.NewScript(ScriptLanguages.Geometry).Text = "circle 5,5 r=2\n";
        scripts.Compile();
        Assert.IsType<GOBFile>(form.GeometryView.GOBFile);
        Assert.IsType<GOBCircle>(form.GeometryView.GOBFile.ActiveLayer.Primitives[0]);
      }
    }

    /// <summary>
    /// Sets the text of a private control through reflection, by field name.
    /// </summary>
    static void Set(FindDialog find, string control, string text)
    {
      ((Control)typeof(FindDialog).GetField(control, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(find)).Text = text;
    }

    [Fact]
    public void FindStepsPastEmptyMatchesAndReplacesTheFoundText()
    {
      using (MainForm form = new MainForm())
      using (ScriptTabView scripts = new ScriptTabView())
      {
        scripts.GeometryView = form.GeometryView;
        TextEdit edit = scripts.NewScript(ScriptLanguages.Javascript);
        edit.Text = "ab\ncd\nef";
        scripts.FindDialog.SearchDocument = edit;
        // "$" is an empty match at each line end: 2 after "ab" and 5 after "cd". FindNext must
        // move past the empty match it stands on.
        Set(scripts.FindDialog, "FindWhat", "$");
        Set(scripts.FindDialog, "ReplaceWith", "!");
        ((CheckBox)typeof(FindDialog).GetField("bUseRegex", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scripts.FindDialog)).Checked = true;
        scripts.FindDialog.FindFirst(0);
        Assert.Equal(2, edit.SelectionStart);
        scripts.FindDialog.FindNext();
        Assert.Equal(5, edit.SelectionStart);
        // the caret moves away before Replace: the found end of line is still the one replaced
        edit.Select(0, 0);
        // The stored match at 5 is replaced, giving "ab\ncd!\nef", and the selection moves on to
        // the end of the text at 9.
        scripts.FindDialog.ReplaceMatch();
        Assert.Equal("ab\ncd!\nef", edit.Text);
        Assert.Equal(9, edit.SelectionStart);

        // unindenting takes only the tabs that begin the lines
        edit.Text = "\tone\ntwo\tthree\n\tfour";
        edit.SelectAll();
        // The tab inside "two\tthree" is not at the start of its line, so it stays.
        edit.UnindentSelection();
        Assert.Equal("one\ntwo\tthree\nfour", edit.Text);
      }
    }

    [Fact]
    public void TextStyleFontSizeReadsBackOnAnotherMachine()
    {
      TextStyle style = new TextStyle("code");
      style.TextFont = new System.Drawing.Font("DejaVu Sans", 9.75f);
      string xml = null;
      // The font is written under a comma culture and read back under the current one, so 9.75
      // must not depend on the culture.
      Helpers.InCommaCulture(() => xml = style.XmlFont);
      TextStyle back = new TextStyle("code");
      back.XmlFont = xml;
      Assert.Equal(9.75f, back.TextFont.Size);
    }
  }
}
