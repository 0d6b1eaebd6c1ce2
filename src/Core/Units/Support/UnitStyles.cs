using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Units.Support
{
    /// <summary>
    /// Encapsulates access to the unit style definitions using a XML file storage and reading method
    /// </summary>
    internal class UnitStyleCollection
    {
        /// <summary>
        /// The file names are fixed per type, so every instance reads the same built-in and user
        /// files from their respective data folders.
        /// </summary>
        static UnitStyleCollection()
        {
            mUserUnitsFileName = "CustomUnitStyles.xml";
            mIXRARIXUnitsFileName = "IXRARIXUnitStyles.xml";
        }
        /// <summary>
        /// Passed the unit map needed for validating the content of the file.
        /// </summary>
        /// <param name="ua">unit map used to validate unit names</param>
        internal UnitStyleCollection(UnitMap ua)
        {
            mUnitStyleList = new List<UnitStyle>();
            try
            {
                // AssertObject on the map comes first because both file reads pass it on to
                // validate each unit name.
                Debugging.AssertObject(ua, "UnitMap passed to the UnitStyleCollection constructor was null.");

                bool readyForWriteToxml = false;
                bool userRequestedXmlRewrite = false;

                // Each file is read in its own try block, so a bad built-in file still lets the
                // user file load, and the reverse. Each failure lands in its own error report.
                try
                {
                    mInternalUnitFilePath = DataFolders.GetIXRARIXFilePath(mIXRARIXUnitsFileName);
                    // Built-in styles are added before user styles, so index 0 of the list is
                    // always a built-in style when that file loads. The fallbacks in GetUnitStyle
                    // depend on that order.
                    mUnitStyleList.AddRange(readXMLFile(mInternalUnitFilePath, ua, false, ref readyForWriteToxml));
                }
                catch (IXRARIXException ixrarixEx)
                {
                    mIXRARIXErrorReport = new DataFileError(mIXRARIXUnitsFileName, true, false, ixrarixEx, null);
                }

                try
                {
                    mUserUnitFilePath = DataFolders.GetCustomerFilePath(mUserUnitsFileName);
                    // This may set userRequestedXmlRewrite when the user file had unknown quantity
                    // elements or entries that had to be filled or replaced.
                    mUnitStyleList.AddRange(readXMLFile(mUserUnitFilePath, ua, true, ref userRequestedXmlRewrite));
                }
                catch (IXRARIXException ixrarixEx)
                {
                    mUserErrorReport = new DataFileError(mUserUnitsFileName, true, true, ixrarixEx, null);
                }

                // Names are compared trimmed here, so "Metric" and "Metric " count as duplicates.
                // The lookup in GetUnitStyle, though, matches names exactly.
                Debugging.AssertCondition(areStyleNamesUnique() == true, "Could not construct UnitStyleCollection because the style names are not unique.");
                // The current style is read before any rewrite. WriteToXML then writes it back
                // through writeCurrentStyle, so the rewritten user file keeps the selection.
                readCurrentStyle();
                if (readyForWriteToxml || userRequestedXmlRewrite)
                {
                    // WriteToXML throws when its flag is true. The outer catch then turns that
                    // into both error reports.
                    WriteToXML(readyForWriteToxml); //just write customer file values                   
                    if (userRequestedXmlRewrite)
                    {
                        string msg = "The custom units styles have been modified, you may wish to inspect the changes.";
                        // This replaces any earlier user error report with a notice that the file
                        // was changed.
                        mUserErrorReport = new DataFileError(mUserUnitsFileName, true, true, null, msg);
                    }
                }
            }
            catch (IXRARIXException ixrarixEx)
            {
                // The same exception is stored as both reports, because here the failing file is
                // not known.
                mUserErrorReport = new DataFileError(mUserUnitsFileName, true, true, ixrarixEx, null);
                mIXRARIXErrorReport = new DataFileError(mIXRARIXUnitsFileName, true, false, ixrarixEx, null);
            }
        }

        /// <summary>
        /// Asserts that each unit style in the style collection has a unique name.
        /// </summary>
        /// <returns>True if all the style names are unique, false if not.</returns>
        private bool areStyleNamesUnique()
        {
            // Every name matches itself, so l is at least 1. Only a count above 1 marks a
            // duplicate. This is quadratic in the number of styles.
            foreach (var name in UnitStyleNames)
            {
                //This should never return a list of less than one, there must be at least one unit style
                int l = 0; //length of the matching name list
                foreach (var name2 in UnitStyleNames)
                {
                    if (name.Trim() == name2.Trim())
                    {
                        l++;
                    }
                }
                if (l > 1)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Psuedo setter for CurrntStyle, also writes the current style to file.
        /// </summary>
        /// <param name="styleName"></param>
        internal void SetCurrentStyle(string styleName)
        {
            // Setting the style also saves it to the user file. readCurrentStyle uses this path
            // too, so reading the preference can write the file.
            Debugging.CheckCondition(!string.IsNullOrEmpty(styleName));
            mCurrentUnitStyle = GetUnitStyle(styleName);
            writeCurrentStyle();
        }

        /// <summary>
        /// used to change the set current unit style
        /// passing a style name returns that style, or the first style if it doesn't exist.
        /// </summary>
        /// <param name="styleName"></param>
        /// <returns></returns>
        private UnitStyle GetUnitStyle(string styleName)
        {
            Debugging.CheckCondition(!String.IsNullOrEmpty(styleName));
            // The match is exact and case-sensitive, unlike the trimmed uniqueness check.
            UnitStyle us = mUnitStyleList.Find(us1 => us1.StyleName == styleName );
            Debugging.CheckCondition(us != null);
            if (us == null)
            {             
                // An unknown name falls back to the first style in the list. An empty list throws
                // here, because the index is out of range.
                us = mUnitStyleList[0];
            }
            Debugging.AssertObject(us, "The style list is empty.");
            return us;
        }

        /// <summary>
        /// attempts to read out the users selected unit style from the XML file
        /// </summary>
        private void readCurrentStyle()
        {
            try
            {
                System.Xml.Linq.XDocument d = System.Xml.Linq.XDocument.Load(mUserUnitFilePath);
                System.Xml.Linq.XElement root = d.Root;
                System.Xml.Linq.XElement CS = root.Element("CurrentStyle");
                string cs;
                // With no stored preference, a name is used that no style is expected to carry, so
                // GetUnitStyle falls back to the first style.
                if (CS == null) cs = "Punt";
                else cs = CS.Value;
                SetCurrentStyle(cs);
            }
            catch (Exception ioEx)
            {
                // This wraps every failure, including a missing user file or missing root, and the
                // constructor records it as a user file error.
                throw new IXRARIXException("Unable to read the unit style preference from the xml file.", ioEx);
            }
        }
        /// <summary>
        /// add a Unit Style to the collection of Unit Styles - sometimes used to add a custom style to a system style list
        /// </summary>
        /// <param name="unitStyle">UnitStyle style to add to the collection</param>
        internal void AddStyle(UnitStyle unitStyle)
        {
            mUnitStyleList.Add(unitStyle);
        }
        /// <summary>
        /// used to remove all the styles from the collection especially for later clearing/adding styles
        /// </summary>
        internal void ClearStyles()
        {
            Debugging.AssertObject(mUnitStyleList, "Couldn't clear the style list, it was null.");
            mUnitStyleList.Clear();
        }
        /// <summary>
        /// sets a specific UnitStyle as the current one.  If one is not set then the first UnitStyle in the collection is used.
        /// </summary>
        internal UnitStyle CurrentStyle
        {
            
            get 
            {
                Debugging.CheckCondition(mCurrentUnitStyle != null);
                if (mCurrentUnitStyle == null)
                {
                    // A name expected to match no style, so the first style in the list becomes
                    // current. This also writes the choice to the user file.
                    SetCurrentStyle("Punt to Default");
                }
                return mCurrentUnitStyle;
            }
        }
        /// <summary>
        /// gets the list of unit style names in the collection
        /// </summary>
        internal IEnumerable<string> UnitStyleNames
        {
            get 
            {
                // The selection is lazy. Count() and every enumeration by a caller walk the
                // current list again.
                IEnumerable<string> a = mUnitStyleList.Select( x => x.StyleName);
                Debugging.AssertObject(a, "The style names were null.");
                Debugging.AssertCondition(a.Count()>0, "The sytle names were empty.");
                return a;
            }
        }
        /// <summary>
        /// returns the list of styles for use of the UnitStyleCollection::UnitStyleList in the interface
        /// </summary>
        internal IEnumerable<UnitStyle> UnitStyleList
        {
            // This is the live list, not a copy. Changes made through AddStyle and ClearStyles
            // show up here.
            get { return mUnitStyleList; }            
        }
        /// <summary>
        /// used to report errors that occurred while reading the user's custom unit style definitions file
        /// </summary>
        internal DataFileError UserErrorReport
        {
            get { return mUserErrorReport; }            
        }
        /// <summary>
        /// used to report errors that occurred while reading the IXRARIX supplied custom unit style definitions file
        /// </summary>
        internal DataFileError IXRARIXErrorReport
        {
            get { return mIXRARIXErrorReport; }            
        }

        /// <summary>
        /// Saves the custom unit styles to the user's custom unit styles XML file
        /// Also writes the current style to xml in that file under the "CurrentStyle" tag
        /// </summary>
        /// <param name="writeIXRARIXFiles"></param>
        internal void WriteToXML(bool writeIXRARIXFiles)
        {
            // put all the custom files in the list
            List<UnitStyle> customListToWrite = mUnitStyleList.Where(x => x.IsCustomStyle).ToList();
            // Only custom styles are saved. The user file is rebuilt from scratch, so any element
            // these writers don't produce is dropped, including ShortName. CurrentStyle is added
            // back below.
            writeFile(mUserUnitFilePath, customListToWrite);

            if (writeIXRARIXFiles)
            {
                Debugging.CheckCondition(false);
                throw new IXRARIXException("IXRARIX UnitStyle data file can only be modified during a debug build");
            }

            //need to write the new current style after writethe units
            writeCurrentStyle();
        }

        private void writeFile(string filePath, List<UnitStyle> styleList)
        {
            try
            {
                Debugging.AssertString(filePath, "filePath in WriteToXML");
                Debugging.AssertCondition(filePath.Contains(".xml"), "file extension was incorrect");

                XDocument d = new XDocument();

                XElement root = new XElement("UnitStyles");

                foreach (UnitStyle style in styleList)
                {
                    XElement us = new XElement("UnitStyle");
                    us.Add(new XElement("Name", style.StyleName));
                    XElement qs = new XElement("QuantityList");
                    foreach (QuantityUnit qu in style.StyleQuantityUnits)
                    {
                        // The element name is the quantity's enum name. readXMLFile parses it back
                        // with Enum.IsDefined, so renaming an ETUnit member makes old files lose
                        // that entry.
                        XElement q = new XElement(qu.Quantity.ToString(), qu.SpecificUnit);
                        qs.Add(q);
                    }
                    us.Add(qs);
                    root.Add(us);
                }

                d.Add(root);
                d.Save(filePath);
            }
            catch (Exception eX)
            {
                throw new IXRARIXException("Unable to write new Unit Style file, the existing file was not modified.", eX);
            }
        }

        /// <summary>
        /// Attempts to write the current unit style to the user's custom unit styles data file under the currentstyle element see also readCurrentStyle
        /// </summary>
        private void writeCurrentStyle()
        {
            try
            {
                // Null or a very short path means there is no user file, as in the stream
                // constructor. The preference is then not saved.
                if (mUserUnitFilePath == null || mUserUnitFilePath.Length < 2)
                {
                    //PUNT HERE - we don't try to set the prefs for the default UnitStyleCollection instance created for the sole purpose of constructing the unit map, 
                    //Which generall remains that way.
                    return;
                }
                else
                {
                    System.Xml.Linq.XDocument d = System.Xml.Linq.XDocument.Load(mUserUnitFilePath);
                    System.Xml.Linq.XElement root = d.Root;
                    System.Xml.Linq.XElement CS = root.Element("CurrentStyle");
                    // The file is saved only when the element is missing or its value differs, so
                    // repeated sets of the same style don't touch the disk.
                    if (CS == null)
                    {
                        CS = new XElement("CurrentStyle", mCurrentUnitStyle.StyleName);
                        root.Add(CS);
                        d.Save(mUserUnitFilePath);
                    }
                    else if (CS.Value != mCurrentUnitStyle.StyleName)
                    {
                        CS.Value = mCurrentUnitStyle.StyleName;
                        d.Save(mUserUnitFilePath);
                    }
                    //no else clause after if(CS == null) & if (CS.Value != mCurrentUnitStyle.StyleName)
                    //      because if CS.Value already == mCurrentUnitStyle.StyleName there is no need to save the file or do anything else.
                }
            }
            catch
            {
                // Save failures are swallowed, apart from the debug check. The in-memory current
                // style stays changed even when the file was not updated.
                Debugging.CheckCondition(false);
            }
        }

        private List<UnitStyle> readXMLFile(string filePath, UnitMap ua, bool isCustom, ref bool reWriteXML)
        {
            try
            {
                Debugging.AssertString(filePath, "filePath in readFile");
                Debugging.AssertCondition(filePath.Contains(".xml"), "file extension was incorrect");
                Debugging.AssertObject(ua, "ua in readFile");
                List<UnitStyle> usl = new List<UnitStyle>();
                XDocument d = XDocument.Load(filePath);
                // Descendants matches UnitStyle elements at any depth under UnitStyles. A style
                // with no QuantityList element throws on Elements() below, and the whole file
                // fails.
                var u = from us in d.Descendants("UnitStyles").Descendants("UnitStyle")
                        select new
                        {
                            name = (string)us.Element("Name"),
                            shortname = (string)us.Element("ShortName"),
                            quantList = us.Element("QuantityList")
                        };
                foreach (var style in u)
                {
                    string name = style.name;
                    string shortname = style.shortname;
                    List<QuantityUnit> quantList = new List<QuantityUnit>();
                    foreach (XElement quant in style.quantList.Elements())
                    {
                        Debugging.CheckCondition(Enum.IsDefined(typeof(ETUnit), quant.Name.ToString()));
                        // Unknown element names are skipped, not parsed, and the file is flagged
                        // for a rewrite so the entry is dropped from disk.
                        if (Enum.IsDefined(typeof(ETUnit), quant.Name.ToString()))
                        {
                            ETUnit q = (ETUnit)Enum.Parse(typeof(ETUnit), quant.Name.ToString() );
                            QuantityUnit qu = new QuantityUnit(quant.Value, q, ua);
                            quantList.Add(qu);
                        }
                        else
                        {
                            reWriteXML = true;
                        }
                    }
                    // Curvature and bending stiffness are derived from the style's own units
                    // before UnitStyle fills the remaining gaps with UnitMap defaults.
                    AddMissing(ua, quantList);
                    UnitStyle us = new UnitStyle(quantList, name, isCustom, ua);
                    // StyleWasFixed is true when entries were added or removed. Replacing an
                    // invalid unit alone does not set it.
                    if (us.StyleWasFixed) { reWriteXML = true; }
                    usl.Add(us);
                }
                if (isCustom == false)
                {
                    // Only the built-in file must yield at least one style. An empty user file is
                    // allowed.
                    Debugging.AssertCondition(usl.Count > 0, "Reading the unit style file from XML returned an empty list.");
                }
                return usl;
            }
            catch (Exception ioEx)
            {
                throw new IXRARIXException("Unable to read the Unit Style File xml file.", ioEx);
            }
        }

        private static void AddMissing(UnitMap ua, List<QuantityUnit> qs)
        {
            // The derived unit is "1/" plus the small-length unit. For example, "mm" gives "1/mm",
            // and a missing entry gives "1/in". It is not checked against the unit options here,
            // so an unlisted result is replaced later by the default.
            if (!qs.Any(x=>x.Quantity == ETUnit.CURVATURE_UNIT))
            {
                var lss = qs.FirstOrDefault(x => x.Quantity == ETUnit.LENGTH_SMALL_UNIT);
                string lengthSmallUnit = (lss == null) ? "in" : lss.SpecificUnit;
                string curveUnit = "1/" + lengthSmallUnit;                
                qs.Add(new QuantityUnit(curveUnit, ETUnit.CURVATURE_UNIT, ua));
            }
            if (!qs.Any(x => x.Quantity == ETUnit.BENDING_STIFFNESS_UNIT))
            {
                var forceUnit = qs.FirstOrDefault(x => x.Quantity == ETUnit.FORCE_UNIT);
                var lengthSmallUnit = qs.FirstOrDefault(x => x.Quantity == ETUnit.LENGTH_SMALL_UNIT);
                string fU = (forceUnit == null) ? "K" : forceUnit.SpecificUnit;
                string lsU = (lengthSmallUnit == null) ? "in" : lengthSmallUnit.SpecificUnit;
                // For example, "kN" and "mm" give "kN-mm^2". If that is not a listed option, kN
                // falls back to "kN-m^2", N to "N-m^2", and anything else to "K-in^2".
                string bendingUnit = fU + "-" + lsU + "^2";
                if (!ua.UnitOptionNames(ETUnit.BENDING_STIFFNESS_UNIT).Contains(bendingUnit))
                {
                    if (fU.Equals("kN", StringComparison.InvariantCultureIgnoreCase))
                    {
                        bendingUnit = "kN-m^2";
                    }
                    else if (fU.Equals("N", StringComparison.InvariantCultureIgnoreCase))
                    {
                        bendingUnit = "N-m^2";
                    }
                    else
                    {
                        bendingUnit = "K-in^2";
                    }
                }
                qs.Add(new QuantityUnit(bendingUnit, ETUnit.BENDING_STIFFNESS_UNIT, ua));
            }
        }

        /// <summary>
        /// Alternate c'tor used by UnitMap unit testing
        /// </summary>
        /// <param name="ua"></param>
        /// <param name="s"></param>
        internal UnitStyleCollection(UnitMap ua, System.IO.Stream s)
        {
            mUnitStyleList = new List<UnitStyle>();
            try
            {
                Debugging.AssertObject(ua, "UnitMap passed to the UnitStyleCollection constructor was null.");
                Debugging.AssertObject(s, "Stream passed to the UnitStyleCollection constructor was null.");

                try
                {
                    mInternalUnitFilePath = null;
                    bool dummy = false; // not passed to writeXML, so not used
                    // This parses with the stream overload, which doesn't call AddMissing. Derived
                    // quantities therefore get UnitMap defaults.
                    mUnitStyleList.AddRange(readXMLFile(s, ua, false, ref dummy));
                }
                catch (IXRARIXException ixrarixEx)
                {
                    mIXRARIXErrorReport = new DataFileError(mIXRARIXUnitsFileName, true, false, ixrarixEx, null);
                }
                // With no user path, this set does not write a file. A missing name falls back to
                // the first style.
                this.SetCurrentStyle("USA (Mixed)");
            }
            catch (IXRARIXException ixrarixEx)
            {
                mUserErrorReport = new DataFileError(mUserUnitsFileName, true, true, ixrarixEx, null);
                mIXRARIXErrorReport = new DataFileError(mIXRARIXUnitsFileName, true, false, ixrarixEx, null);
            }
        }


        private List<UnitStyle> readXMLFile(Stream str, UnitMap ua, bool isCustom, ref bool reWriteXML)
        {
            try
            {
                Debugging.AssertObject(str, "stream in readFile");
                Debugging.AssertObject(ua, "ua in readFile");
                List<UnitStyle> usl = new List<UnitStyle>();
                XDocument d = XDocument.Load(str);
                var u = from us in d.Descendants("UnitStyles").Descendants("UnitStyle")
                        select new
                        {
                            name = (string)us.Element("Name"),
                            shortname = (string)us.Element("ShortName"),
                            quantList = us.Element("QuantityList")
                        };
                foreach (var style in u)
                {
                    string name = style.name;
                    string shortname = style.shortname;
                    List<QuantityUnit> quantList = new List<QuantityUnit>();
                    foreach (XElement quant in style.quantList.Elements())
                    {
                        Debugging.CheckCondition(Enum.IsDefined(typeof(ETUnit), quant.Name.ToString()));
                        if (Enum.IsDefined(typeof(ETUnit), quant.Name.ToString()))
                        {
                            ETUnit q = (ETUnit)Enum.Parse(typeof(ETUnit), quant.Name.ToString() );
                            QuantityUnit qu = new QuantityUnit(quant.Value, q, ua);
                            quantList.Add(qu);
                        }
                        else
                        {
                            reWriteXML = true;
                        }                      
                    }
                    UnitStyle us = new UnitStyle(quantList, name, isCustom, ua);
                    if (us.StyleWasFixed) { reWriteXML = true; }
                    usl.Add(us);
                }
                if (isCustom == false)
                {
                    Debugging.AssertCondition(usl.Count > 0, "Reading the unit style file from XML returned an empty list.");
                }
                return usl;
            }
            catch (Exception ioEx)
            {
                throw new IXRARIXException("Unable to read the Unit Style File xml file.", ioEx);
            }
        }
        #region Implementation Details

        private List<UnitStyle> mUnitStyleList = null;
        private UnitStyle mCurrentUnitStyle = null; //Current selected unit style
        private string mInternalUnitFilePath = null;
        private string mUserUnitFilePath = null;
        private static string mUserUnitsFileName; //unit style "database"
        private static string mIXRARIXUnitsFileName; //unit style "database"
        private DataFileError mIXRARIXErrorReport = null;
        private DataFileError mUserErrorReport = null;

        #endregion
    }
    /// <summary>
    /// Encapsulates the data associated with one style, consisting of a list of physical quantities and the 'unit for that quantity in the set
    /// Names style
    /// StyleQuantityUnits
    /// </summary>
    internal class UnitStyle
    {
        /// <summary>
        /// c'tor for UnitStyle, also builds the StyleQuantityUnits for the instance
        /// </summary>
        /// <param name="pairlist">List of quantity unit pairs for the UnitStyle</param>
        /// <param name="name">name of the unit style as it should appear in the UI</param>
        /// <param name="isCustom">true if it is a user custom unit, false for a system supplied unit style</param>
        /// <param name="ua">UnitMap, dependant on order of creation, potential circular construction dependance with UnitStyleCollection</param>
        internal UnitStyle(List<QuantityUnit> pairlist, string name, bool isCustom, UnitMap ua)
        {
            Debugging.AssertObject(pairlist,"pairlist in UnitStyle");
            Debugging.AssertString(name, "name in UnitStyle");
            validateQuantityUnitList(pairlist, ua);
            mStyleQuantityUnits = pairlist;
            // The sort runs after validation, so added defaults and replaced entries also end up
            // in SortQuantityUnit order.
            mStyleQuantityUnits.Sort(new SortQuantityUnit());
            mStyleName = name;
            mIsCustom = isCustom;
        }      
         /// <summary>
        /// Passed on construction of a style, check that there is an entry for each physical quantity in a style, if not add default from UnitMap
        /// </summary>
        /// <param name="pairlist">the pair list for the style in formation</param>
        /// <param name="ua">the unit map</param>
        private void validateQuantityUnitList(List<QuantityUnit> pairlist, UnitMap ua)
        {            
            Debugging.AssertObject(ua, "Tried to add a missing quantity unit but the unit map was null.");
            foreach (ETUnit physicalQuantity in Enum.GetValues(typeof(ETUnit)))
            {
                // Each enum value missing from the list gets the UnitMap default and marks the
                // style as fixed.
                if (pairlist.Find(qu => qu.Quantity == physicalQuantity) == null)
                {
                    pairlist.Add(ua.DefaultQuantityUnit(physicalQuantity));
                    mStyleWasFixed = true;
                }  
            }
            // The loop runs backwards so RemoveAt doesn't shift entries that are still to be
            // checked.
            for (int si = pairlist.Count - 1; si >= 0; si--)
            {
                QuantityUnit qu = pairlist[si];
                if (!Enum.IsDefined(typeof(ETUnit), qu.Quantity))
                {
                    pairlist.RemoveAt(si);
                    mStyleWasFixed = true;
                }                
            }
            pairlist.ToList().ForEach(q => {
                // An unknown unit name is swapped for the default at the same index, so the list
                // length is kept.
                if (!ua.UnitOptionNames(q.Quantity).Contains(q.SpecificUnit))
                {
                    int i = pairlist.IndexOf(q);
                    QuantityUnit qdef = ua.DefaultQuantityUnit(q.Quantity);
                    pairlist.RemoveAt(i);
                    pairlist.Insert(i, qdef);
                }
            });

            //by far the easiest way to make sure that all the quantities are legally accouunted for and that the fix method above is working....
            string msg = String.Format("The style, {0}, doesn't have a definition for each required physical quantity.", mStyleName);
            // The count equals the number of enum names only when each quantity appears once. A
            // duplicate entry in the file would fail this check.
            Debugging.AssertCondition(pairlist.Count == Enum.GetNames(typeof(ETUnit)).Length, msg);

        }
        /// <summary>
        /// The StyleQuantityUnits - a list of physical quantity/unit pairs taken from a unit styles from the data file
        /// </summary>
        internal IEnumerable<QuantityUnit> StyleQuantityUnits { get { return mStyleQuantityUnits.Skip(0); } }
        /// <summary>
        /// the style name for use in generating a display list
        /// </summary>
        internal string StyleName { get { return mStyleName; } }
        /// <summary>
        /// true if the style is a user unit style, false if it is a system unit style
        /// </summary>
        internal bool IsCustomStyle { get { return mIsCustom; } }

        internal bool StyleWasFixed { get {
                return mStyleWasFixed;
            } }
        /// <summary>
        /// get the full designation of a unit given ETUnit type
        /// </summary>
        /// <param name="u">unit type from GeneralUtilites.ETUnits</param>
        /// <returns>full name of unit as currently designated by the UnitStyle</returns>

        internal string UnitName(ETUnit u)
        {
            try
            {
                // Find returns null for a missing quantity. The resulting NullReferenceException
                // is caught and rethrown with the quantity name.
                return mStyleQuantityUnits.Find(up => up.Quantity == u).SpecificUnit;
            }
            catch (Exception exc)
            {
                throw new IXRARIXException(String.Format("A specific unit for {0} was not found in the current unit style.", u.ToString()), exc);
            }
        }

       

        /// <summary>
        /// Returns the conversion from  the default internal unit and returns the converted value in external unit terms
        /// </summary>
        /// <param name="u">enumerated ETUnit</param>
        /// <returns>conversion of internal unit to external unit</returns>
        internal double UnitConversion(ETUnit u)
        {
            try
            {
                // The conversion value is display units per internal unit. A missing quantity
                // throws here and is wrapped below.
                double cv = mStyleQuantityUnits.Find(up => up.Quantity == u).ConversionValue;
                Debugging.AssertCondition(cv > 0.0, "UnitConverion zero or negative ConversionValue");
                return cv;
            }
            catch (Exception exc)
            {
                throw new IXRARIXException(String.Format("The unit conversion for {0} was not valid in the current unit style.", u.ToString()), exc);
            }
        }
        /// <summary>
        /// Converts an external value from the quantity's specific unit to double value in the internal (database) unit
        /// </summary>
        /// <param name="u">quantity for the value</param>
        /// <param name="vExternal">value in the currently designated unit</param>
        /// <returns>number in the quantity's default internal unit</returns>
        internal double InternalValue(ETUnit u, double vExternal)
        {
            // For example, with a conversion of 25.4, an external value of 50.8 gives 2.0
            // internally.
            return vExternal / UnitConversion(u);            
        }
        /// <summary>
        /// Converts an internal (internal type unit or database unit) value to the equivalent valuein the unit style's currently designated specific unit
        /// </summary>
        /// <param name="u">quantity for the value</param>
        /// <param name="vInternal">value in the quantity's default internal unit</param>
        /// <returns>number in the currently designated external unit</returns>
        internal double DisplayValue(ETUnit u, double vInternal)
        {
            // This is the inverse of InternalValue. With a conversion of 25.4, an internal value
            // of 2.0 displays as 50.8.
            return vInternal * UnitConversion(u);         
        }        
        #region Implementation Details

        List<QuantityUnit> mStyleQuantityUnits;
        string mStyleName;
        bool mIsCustom;        
        bool mStyleWasFixed = false;

        #endregion Implementation Details
    }
}
