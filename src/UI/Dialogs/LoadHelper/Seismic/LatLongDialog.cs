using System;
using System.Windows;
using System.ComponentModel;
using System.Net;
using System.IO;
using IXRARIX.Core.Utility;
using Reflection = IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Units;
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.Data.Load.ASCE7;
using IXRARIX.UI.Inspector;
using Newtonsoft.Json;

namespace IXRARIX.UI.Dialogs.LoadHelper.Seismic
{
    /// <summary>
    /// Interaction logic for LatLongDialog.xaml
    /// </summary>
    public partial class LatLongDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The class contains the results of a valid USGS call.
        /// </summary>
        public class Result
        {
            /// <summary>
            /// The Ss, S1 and TL values are fixed at construction, so a Result cannot change after
            /// the dialog closes.
            /// </summary>
            private readonly double mSs;
            private readonly double mS1;
            private readonly double mTL;

            /// <summary>
            /// This is the Ss value that was determined and reported by the USGS web call.
            /// </summary>
            public double Ss => mSs;

            /// <summary>
            /// This is the S1 value that was determined and reported by the USGS web call.
            /// </summary>
            public double S1 => mS1;

            /// <summary>
            /// This is the TL value that was determined and reported by the USGS web call.
            /// </summary>
            public double TL => mTL;

            /// <summary>
            /// Construct the result.
            /// </summary>
            /// <param name="ss"></param>
            /// <param name="s1"></param>
            /// <param name="tl"></param>
            public Result(double ss, double s1, double tl)
            {
                mSs = ss;
                mS1 = s1;
                mTL = tl;
            }
        }

        #region USGS Web Call Data Structure
        /// <summary>
        /// Only the JSON fields read here are declared. Newtonsoft.Json skips response members that
        /// have no matching property.
        /// </summary>
        private class USGSJson
        {
            public USGSRequest request { get; set; }
            public USGSResponse response { get; set; }
        }

        private class USGSRequest
        {
            public string status { get; set; }
            /// <summary>
            /// Only the exact status "success" counts. Any other text, or a null status, is treated
            /// as a failure.
            /// </summary>
            public bool successful => status == "success";
        }

        private class USGSResponse
        {
            public USGSData data { get; set; }
        }

        private class USGSData
        {
            public double ss { get; set; }
            public double s1 { get; set; }
            public double tl { get; set; }
        }
        #endregion

        #region LatLongBuilder -- Provided by Web Call
        private class LatLongBuilder : UIObject
        {
            #region Properties Provided by API Call
            /// <summary>
            /// The inspector range limits latitude to 0 through 90 and longitude to -180 through 0.
            /// </summary>
            [Reflection.Units(ETUnit.UNITLESS_UNIT, ETUnitRange.SPECIFIED_RANGE, 0.0, 90.0)]
            [Reflection.Format(ETUnitFormat.FIXED_UNIT, 4)]
            [Description("The Latitude of the project site.")]
            public double Latitude { get; set; }
            
            [Reflection.Units(ETUnit.UNITLESS_UNIT, ETUnitRange.SPECIFIED_RANGE, -180, 0.0)]
            [Reflection.Format(ETUnitFormat.FIXED_UNIT, 4)]
            [Description("The Longitude of the project site.")]
            public double Longitude { get; set; }
            
            /// <summary>
            /// The raw nullable results are hidden from the inspector. The formatted display
            /// properties below are shown in their place.
            /// </summary>
            [Browsable(false)]
            public bool Successful { get; set; }
            
            [Browsable(false)]
            public double? Ss { get; set; }
            
            [Browsable(false)]
            public double? S1 { get; set; }
            
            [Browsable(false)]
            public double? TL { get; set; }
            #endregion

            #region Properties With Special Display Conditions
            /// <summary>
            /// The inspector text for these three names comes from DisplayValue, not from these
            /// getters.
            /// </summary>
            [DisplayName( "Ss, g" )]
            [Description( "The mapped MCER spectral response acceleration parameter at short periods." )]
            public string SsDisplay => mDisplay;

            [DisplayName( "S1, g" )]
            [Description( "The mapped MCER spectral response acceleration parameter at a period of 1-second." )]
            public string S1Display => mDisplay2;

            [DisplayName( "TL" )]
            [Description( "The mapped long-period transition period." )]
            public string TLDisplay => mDisplay3;
            #endregion

            private readonly string mDisplay;
            private readonly string mDisplay2;
            private readonly string mDisplay3;

            /// <summary>
            /// Every property of the builder is placed in a single "Search" category.
            /// </summary>
            public override string Category(string propertyName) => "Search";

            /// <summary>
            /// This routine returns the custom formatted property values for the unique properties.
            /// </summary>
            /// <param name="propertyName"></param>
            /// <param name="showUnit"></param>
            /// <returns></returns>
            public override string DisplayValue(string propertyName, bool showUnit)
            {
                if ( propertyName == "SsDisplay" ) return display( Ss );
                if ( propertyName == "S1Display" ) return display( S1 );
                if ( propertyName == "TLDisplay" ) return display( TL, ETUnit.TIME_UNIT );

                return base.DisplayValue(propertyName, showUnit);
            }

            #region Utility
            /// <summary>
            /// Empty the builder.
            /// </summary>
            public void Clear()
            {
                // Latitude and Longitude are kept, so the user can adjust them and search again.
                Successful = false;
                Ss = null;
                S1 = null;
                TL = null;

                InvalidateCategories();
            }

            /// <summary>
            /// This formats an optional value for display.
            /// </summary>
            /// <param name="d"></param>
            /// <param name="unit"></param>
            /// <returns></returns>
            internal static string display( double? d, ETUnit unit = ETUnit.UNITLESS_UNIT )
            {
                // A value that has not been fetched shows as "Not set" rather than 0. Set values
                // show three decimals, for example 1.5 as 1.500.
                if ( !d.HasValue ) return "Not set";

                return Unit.show( unit, d.Value, ETUnitFormat.FIXED_UNIT, 3, ETShowUnit.SHOW_UNIT );
            }
            #endregion
        }
        #endregion

        private readonly RiskCategory mRisk;
        private readonly SiteInfo mSiteInfo;

        #region Dialog Utility
        /// <summary>
        /// Show the Lat/Long dialog
        /// </summary>
        /// <param name="risk"></param>
        /// <param name="siteInfo"></param>
        /// <returns></returns>
        public static Result Display(RiskCategory risk, SiteInfo siteInfo)
        {
            LatLongDialog dlg = new LatLongDialog( risk, siteInfo );
            if ( dlg.ShowDialog() != true ) return null;

            return dlg.GetResult();
        }

        /// <summary>
        /// Construct the Lat/Long dialog.
        /// </summary>
        /// <param name="risk"></param>
        /// <param name="siteInfo"></param>
        private LatLongDialog( RiskCategory risk, SiteInfo siteInfo )
        {
            mRisk = risk;
            mSiteInfo = siteInfo;

            // The DataContext is set before InitializeComponent so the Accept button's CanAccept
            // binding resolves when the XAML loads.
            DataContext = this;

            InitializeComponent();

            // The dialog is owned by the main window so CenterOwner has a window to center on.
            Owner = Application.Current.MainWindow;

            mInspector.Inspector = new SingleInspector( new LatLongBuilder() );
        }

        /// <summary>
        /// This returns the latest dialog result.
        /// </summary>
        /// <returns></returns>
        private Result GetResult()
        {
            // The main dialog validation should only allow calls with valid return values.
            return GetBuilder().Map( i => new Result( i.Ss.Value, i.S1.Value, i.TL.Value ) );
        }
        #endregion

        #region Event Handlers
        private void OnSearch(object sender, RoutedEventArgs e)
        {
            try
            {
                TrySearch();
            }
            catch (Exception ex)
            {
                ShowFailureWarning(ex.Message);
                GetBuilder().Clear();
            }
            finally
            {
                // The Accept button is re-evaluated and the inspector refreshed after every search
                // outcome, because the builder properties raise no change notice of their own.
                OnPropertyChanged("CanAccept");
                mInspector.Inspector.OnObjectsModified();
            }
        }

        /// <summary>
        /// This routine runs when the Accept button is pressed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAccept(object sender, RoutedEventArgs e) => DialogResult = true;

        /// <summary>
        /// This routine runs when the Cancel button is pressed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCancel(object sender, RoutedEventArgs e) => DialogResult = false;
        #endregion

        #region Inspector
        /// <summary>
        /// This binding is first read during InitializeComponent, before the inspector is assigned.
        /// GetBuilder then returns null, and the result falls back to false.
        /// </summary>
        public bool CanAccept => GetBuilder()?.Successful ?? false;

        private LatLongBuilder GetBuilder() => (LatLongBuilder)((SingleInspector)mInspector.Inspector)?.Single;
        #endregion

        #region Search
        /// <summary>
        /// This routine attempts to get the Ss, S1, and TL information from the USGS website.  If
        /// any int value throws an exception, then this routine will fail.
        /// </summary>
        private void TrySearch()
        {
            // First build our web address and get the web response.
            LatLongBuilder builder = GetBuilder();
            
            WebResponse response = WebRequest.Create( WebAddress( builder.Latitude, builder.Longitude ) ).GetResponse();
            using (Stream stream = response.GetResponseStream())
            {
                USGSJson content = JsonConvert.DeserializeObject<USGSJson>( new StreamReader(stream).ReadToEnd() );

                // It's not perfect, but we need to know what is wrong.
                if ( content?.request.successful == true )
                {
                    builder.Successful = true;
                    builder.Ss = content.response.data.ss;
                    builder.S1 = content.response.data.s1;
                    builder.TL = content.response.data.tl;
                }
                else
                {
                    ShowFailureWarning( content?.request.status ?? "None." );
                    builder.Clear();
                }
            }
            response.Close();
        }

        /// <summary>
        /// This returns the web address required to do the Lat/Long search.
        /// </summary>
        /// <returns></returns>
        private string WebAddress( double lat, double longit )
        {
            // Build the formatted string.
            string siteClass = mSiteInfo.SiteClass.JsonName();
            string risk = mRisk.ToString();
            string appName = IXRARIX.Core.Licensing.Product.Information.Name;
            // The design standard is fixed to "asce7-16". For latitude 34.05 and longitude -118.25
            // the query reads latitude=34.05&longitude=-118.25, followed by the risk enum name,
            // the site class JSON name and the product name as the title.
            string web = string.Format( System.Globalization.CultureInfo.InvariantCulture, "https://earthquake.usgs.gov/ws/designmaps/{0}.json?latitude={1}&longitude={2}&riskCategory={3}&siteClass={4}&title={5}", "asce7-16", lat, longit, risk, siteClass, appName );

            return web;
        }

        /// <summary>
        /// This displays a failure warning.
        /// </summary>
        /// <param name="innerMsg"></param>
        private void ShowFailureWarning( string innerMsg ) => MessageBoxLink.ShowWarning("Failed to determine values. \nPlease try a new Lat/Long combination, or cancel the dialog. \n\nAdditional details: " + innerMsg, Product.Information.Name);
        #endregion

        #region Property Changed
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This routine notifies observers that a property has changed.
        /// </summary>
        /// <param name="propertyName">Property name that has changed</param>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
