/*
 * Checks that GOBText turns a string into the closed outlines of its letters as polylines: "Ho"
 * gives three contours, each closed or ending where it starts, with a height that fits the text
 * size of 10.
 */
using System;
using Geom;
using Xunit;

namespace gob.Tests
{
  public class TextTests
  {
    [Fact]
    public void TextBecomesTheClosedOutlinesOfItsLetters()
    {
      GOBText text = new GOBText(new Point2F(0, 0), "Ho", 10f);
      GOBPolyLine[] plines = text.ToPolyLineArray(5);
      // H is one contour, o is two
      Assert.Equal(3, plines.Length);
      float ymin = float.MaxValue, ymax = float.MinValue;
      foreach (GOBPolyLine p in plines)
      {
        Assert.True(p.Closed || p.Points[0].Point == p.Points[p.Points.Count - 1].Point);
        foreach (PolyLineItem item in p.Points)
        {
          ymin = Math.Min(ymin, item.Point.Y);
          ymax = Math.Max(ymax, item.Point.Y);
        }
      }
      // The letters span between 5 and 10.5 for a text size of 10.
      Assert.InRange(ymax - ymin, 5f, 10.5f);
    }
  }
}
