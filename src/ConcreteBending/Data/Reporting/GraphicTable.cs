namespace IXRARIX.ConcreteBending.Data.Reporting
{
  using System.Windows.Media.Imaging;

  using System;
  using System.IO;
  using System.Drawing;

  using IXRARIX.Data.Report;

  public class GraphicTable : BaseReportTable
  {
    private BitmapSource mSource;

    public GraphicTable()
      : this("Graphic Table", null)
    {
    }

    /// <summary>
    /// Used by subclasses that provide their own image, so no source is stored.
    /// </summary>
    public GraphicTable(string title, TableGroup group)
      : base(title, group, false)
    {
      mSource = null;

      ResetTableDefaults();
      ShowColumnHeaders = false;
    }

    public GraphicTable(string title, BitmapSource source)
      : base(title, TableGroup.Graphic, false)
    {
      // The source is cloned so later changes to the caller's image do not reach the report.
      mSource = source?.CloneCurrentValue();

      ResetTableDefaults();
      ShowColumnHeaders = false;
    }

    protected override void Copy(ReportTable table)
    {
      base.Copy(table);

      // Only the source reference is shared here, not cloned, so the copy and the original point
      // to the same image.
      if (table is GraphicTable)
        mSource = ((GraphicTable)table).mSource;
    }

    public override string Description => "Displays a graphic image.";

    public override ReportTable CloneDefault()
    {
      return new GraphicTable(Title, mSource);
    }

    public override Type DataType => typeof(string);

    /// <summary>
    /// A table without an image produces no rows and is left out of the report.
    /// </summary>
    public override bool WouldGenerateRows(ITextReport report)
    {
      return mSource != null;
    }

    protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
    {
      return WouldGenerateRows(report);
    }

    public override bool IsAvailableForProject(IReadOnlyProject project)
    {
      return true;
    }

    /// <summary>
    /// Builds a new bitmap on every read by round-tripping through PNG (on a stream of its own,
    /// which a bitmap reads while it lives), so callers own and should dispose each result.
    /// </summary>
    public virtual Bitmap Bitmap => GetFromSource(mSource);

    /// <summary>
    /// The PNG round trip of Bitmap, also used by subclasses that keep their own bitmap; a null
    /// source gives null.
    /// </summary>
    protected Bitmap GetFromSource(BitmapSource source)
    {
      if (source != null)
      {
        PngBitmapEncoder encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(source));

        using (MemoryStream str = new MemoryStream())
        {
          encoder.Save(str);

          return new Bitmap(new MemoryStream(str.ToArray()));
        }
      }

      return null;
    }
  }
}
