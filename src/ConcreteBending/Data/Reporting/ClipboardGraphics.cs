/*
 * Holds an image, taken from a WPF BitmapSource, as a System.Drawing bitmap and shows it as a
 * report graphic table. The table counts as available and generates only while the clipboard holds
 * an image. The constructor converts the source once through the base class PNG round trip, clones
 * share that one bitmap, and each Bitmap read hands out a fresh copy.
 */
namespace IXRARIX.ConcreteBending.Data.Reporting
{
  using System;
  using System.Drawing;
  using System.Windows.Controls;
  using System.Windows.Media.Imaging;

  using IXRARIX.Data.Report;
  using System.Windows;

  public partial class ClipboardGraphics : GraphicTable
  {
    /// <summary>
    /// Converted once in the constructor and null after the parameterless constructor, in which
    /// case Bitmap returns null.
    /// </summary>
    private Bitmap mBitmap;
    /// <summary>
    /// Per instance, so each table keeps its own title for CloneDefault.
    /// </summary>
    private string mName = "Clipboard Graphics";

    public ClipboardGraphics()
    {
    }

    public ClipboardGraphics(string name, BitmapSource source) 
      : base(name, TableGroup.Graphic)
    {
      mName = name;
      mBitmap = GetFromSource(source);
    }

    public override string Description => "Displays the graphic image placed on the cliboard.";

    public override ReportTable CloneDefault()
    {
      // The clone takes the same bitmap reference instead of re-encoding, which is sound because
      // Bitmap never returns the stored object itself.
      return new ClipboardGraphics() { Title = mName, mBitmap = mBitmap, mName = mName };
    }

    public override Type DataType => typeof(string);

    /// <summary>
    /// Read at each call, so availability follows the clipboard's current content, not the stored
    /// image.
    /// </summary>
    protected bool HaveClipboardImage => Clipboard.ContainsImage();
  
    protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
    {
      return IsAvailableForProject(report.Project) && HaveClipboardImage; 
    }

    public override bool IsAvailableForProject(IReadOnlyProject project)
    {
      return HaveClipboardImage;
    }

    public override bool WouldGenerateRows(ITextReport report)
    {
      return HaveClipboardImage;
    }

    /// <summary>
    /// A fresh copy per read, so a caller can dispose it without touching the shared stored bitmap.
    /// </summary>
    public override Bitmap Bitmap => mBitmap == null ? null : new Bitmap(mBitmap);
  }
}
