/*
 * Contract for a load page that names its load source, builds a report DataTable and responds to
 * unit changes, with property change notification.
 */
using IXRARIX.Data.Load;
using System.ComponentModel;
using System.Data;

namespace IXRARIX.UI.Dialogs.LoadHelper
{
    public interface ILoadPage : INotifyPropertyChanged
    {
        LoadSource LoadSource { get; }
        DataTable GetReportTable();
        void UnitChange();
    }
}
