/*
 * Keeps one process-wide report style manager, created by LoadDatabase and reached afterwards
 * through Instance. SetData overrides the base hook that is fed XML content, turning each matching
 * element into a text report filed as a built-in or a customer style. AddOrUpdateStyle keeps
 * customer styles under unique names and marks the store as changed.
 */
namespace IXRARIX.ConcreteBending.Data.Reporting
{
  using System.Collections.Generic;
  using System.Xml.Linq;
  using System.IO;

  using IXRARIX.Data.Report;
  using Core.Utility;

  public class ReportStyleManager : BaseReportStyleManager
  {
    private static ReportStyleManager mDB;

    public static IReadOnlyList<BaseDataError> LoadDatabase(string productName)
    {
      Debugging.AssertString(productName, "product name must be specified");
      // LoadDatabase must run once and before Instance is read; a second call trips this
      // assertion.
      Debugging.AssertCondition(mDB == null, "LoadDatabase should only be called once.");

      // For example, product "Slab" gives the folder name "Slab Reports".
      mDB = new ReportStyleManager(productName + " Reports");

      return mDB.ReadDatabase();
    }

    public static ReportStyleManager Instance
    {
      get 
      {
        Debugging.AssertObject(mDB, "Must load report styles before using them.");
        return mDB; 
      }
    }

    private ReportStyleManager(string databaseFolder)
      : base(databaseFolder)
    {
    }

    protected override void SetData(bool user, XElement parent, FileInfo fileInfo)
    {
      // Only the customer file is remembered.
      if (user)
        mUserPath = fileInfo;

      foreach(XElement element in parent.Elements(ElementName))
      {
        TextReport style = new TextReport(null, user ? ReportStatus.CustomerStyle
                                                   : ReportStatus.IXRARIXStyle);

        style.ReadStyle(element);

        if (user)
          mCustomerReports.Add(style);
        else
          mIXRARIXReports.Add(style);
      }
    }

    public override string AddOrUpdateStyle(ITextReport style)
    {
      // A new customer-status report is built from the incoming style, so the stored entry is
      // never the caller's object.
      BaseTextReport newStyle = new TextReport(null, ReportStatus.CustomerStyle, style);
      BaseTextReport existing = FindStyleByName(style.Name);
      string message = null;

      if (existing == null)
        mCustomerReports.Add(newStyle);
      else
      {
        // A built-in name can't be reused. A null return means the style was added; otherwise the
        // text comes from ModifyStyle or this rejection.
        if (existing.IsCustomerStyle)
        {
          message = ModifyStyle(existing, newStyle);
        }
        else
          message = "This name is already used for a built-in style, please use a different name.";
      }

      // Set on every path through the method.
      mIsDirty = true;
      
      return message;
    }
  }
}
