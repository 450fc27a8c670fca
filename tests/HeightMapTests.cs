/*
 * Turns pixel brightness into depth: HeightMapGenerator and UnsafeBitmap.GenerateHeightMap each
 * add a single zigzag GOBLine to the document's active layer, with one point per pixel and Z
 * placed between the given limits.
 */
using System.Drawing;
using Geom;
using Xunit;

namespace gob.Tests
{
  public class HeightMapTests
  {
    [Fact]
    public void ImageBecomesAZigZagLineWithinTheZRange()
    {
      Bitmap bmp = new Bitmap(2, 2);
      bmp.SetPixel(0, 0, Color.White);
      bmp.SetPixel(1, 0, Color.Black);
      bmp.SetPixel(0, 1, Color.Black);
      bmp.SetPixel(1, 1, Color.Black);
      GOBFile f = new GOBFile();
      // NewFile sets up the active layer that Generate adds its line to.
      f.NewFile();
      HeightMapGenerator hm = new HeightMapGenerator();
      hm.GOBFile = f;
      hm.Bitmap = bmp;
      hm.Zmin = -10;
      hm.Zmax = 0;
      // Invert maps white to Zmin (-10) and black to Zmax (0).
      hm.Invert = true;
      hm.XSize = 2;
      hm.YSize = 2;
      hm.Generate();
      Point3FArray pts = ((GOBLine)f.ActiveLayer.Primitives[0]).Points;
      Assert.Equal(4, pts.Count);
      // the white pixel is the deepest once inverted, the black ones the highest
      Assert.Equal(new Point3F(0, 2, -10), pts[0]);
      Assert.Equal(new Point3F(1, 2, 0), pts[1]);
      // the second row runs backwards
      Assert.Equal(new Point3F(1, 1, 0), pts[2]);

      // an all-black image lies flat, at the top once inverted
      hm.Bitmap = new Bitmap(2, 2);
      hm.Generate();
      GOBPrimitiveList prims = f.ActiveLayer.Primitives;
      // Generate adds a further line instead of replacing the first one, so the newest is the last
      // primitive.
      Assert.Equal(0f, ((GOBLine)prims[prims.Count - 1]).Points[0].Z);
    }

    [Fact]
    public void ScriptHeightMapSpansZminToZmax()
    {
      Bitmap bmp = new Bitmap(2, 1);
      bmp.SetPixel(0, 0, Color.White);
      bmp.SetPixel(1, 0, Color.Black);
      GOBFile f = new GOBFile();
      new UnsafeBitmap(bmp).GenerateHeightMap(f, -5, 5, 2, 1, 0, 0);
      Point3FArray pts = ((GOBLine)f.ActiveLayer.Primitives[0]).Points;
      // Without inversion here, the white pixel reaches the top limit 5 and the black pixel the
      // bottom limit -5.
      Assert.Equal(5f, pts[0].Z);
      Assert.Equal(-5f, pts[1].Z);
      f = new GOBFile();
      new UnsafeBitmap(new Bitmap(2, 1)).GenerateHeightMap(f, -5, 5, 2, 1, 0, 0);
      // A blank image lies at the bottom limit.
      Assert.Equal(-5f, ((GOBLine)f.ActiveLayer.Primitives[0]).Points[0].Z);
    }
  }
}
