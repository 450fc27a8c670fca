/*
 * Builds the main window and checks that it registers its controls in the static members of
 * ThisApplication and links GeometryView and GOBTree to each other. Importing a DXF or reading
 * G-code into the view's document must fill the tree with file, layer and shape nodes, and a tree
 * selection must reach the view and the property grid.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace gob.Tests
{
  public class MainFormTests
  {
    [Fact]
    public void MainWindowJoinsItsPartsAndShowsAnImportedDXF()
    {
      using (MainForm form = new MainForm())
      {
        form.Show();
        Assert.Same(form, ThisApplication.TopWindow);
        Assert.Same(form.Log, ThisApplication.TextLogger);
        Assert.Same(form.GOBTree, ThisApplication.TreeView);
        Assert.Same(form.ObjectProperties, ThisApplication.ObjectProperties);
        Assert.Same(form.GeometryView, form.GOBTree.GeometryView);
        Assert.Same(form.GOBTree, form.GeometryView.GOBTree);

        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dxf");
        // The DXF group codes are 0 for entity type, 8 for layer, 10/20/30 for the centre and 40
        // for the radius, so this is one circle at (5,5) with a radius of 2.
        File.WriteAllText(path, "0\nSECTION\n2\nENTITIES\n0\nCIRCLE\n8\n0\n10\n5\n20\n5\n30\n0\n40\n2\n0\nENDSEC\n0\nEOF\n");
        form.ImportDXF(path);
        // The tree nests a file node, then a layers node, then each layer, then its shapes.
        TreeNode layer = form.GOBTree.Nodes[0].Nodes[0].Nodes[0];
        Assert.Equal("Default", layer.Text);
        Assert.Equal("Circle (1)", layer.Nodes[0].Text);

        // a click on the tree's shape selects it in the view and shows it in the property grid
        form.GOBTree.SelectedNode = layer.Nodes[0];
        Assert.Single(form.GeometryView.SelectedPrimitives);
        Assert.IsType<GOBCircle>(form.ObjectProperties.SelectedObject);
      }
    }

    [Fact]
    public void GCodeFileOpenedInTheViewFillsTheTree()
    {
      using (MainForm form = new MainForm())
      {
        string path = Helpers.TempFile(".nc");
        File.WriteAllText(path, "G21 G90\nG00 X0 Y0\nG01 X10 Y0\nG02 X20 Y0 I5 J0\n");
        form.GeometryView.GOBFile = new GCodeGOBFile();
        form.GeometryView.GOBFile.ReadFile(path);
        // Reading into the document assigned to the view relabels the tree's root with the file
        // name.
        Assert.Equal(Path.GetFileName(path), form.GOBTree.Nodes[0].Text);
        TreeNode layers = form.GOBTree.Nodes[0].Nodes[0];
        // The three layers are listed in a fixed order with Arcs second, and Arcs holds the single
        // G02.
        Assert.Equal(3, layers.Nodes.Count);
        Assert.Equal("Arcs", layers.Nodes[1].Text);
        Assert.Single(layers.Nodes[1].Nodes);
        // a program with no codes still lists the three layers
        form.GeometryView.GOBFile.ReadTextStream(new StringReader(""), new System.Text.StringBuilder());
        Assert.Equal(3, form.GOBTree.Nodes[0].Nodes[0].Nodes.Count);
      }
    }
  }
}
