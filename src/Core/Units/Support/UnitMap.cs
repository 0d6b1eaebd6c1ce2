/*
 * Loads a table of physical quantities and their unit options from XML, then answers lookups
 * against it: the units for a quantity, its default unit, a unit's conversion factor, and the
 * conversion of an external value to the internal one. Both constructors pass their source to a
 * ReadFromXML overload, which turns each PhysicalQuantity element into a QuantityUnitSet of
 * QuantityUnit entries. The list it returns is the state every query reads. A load failure is
 * caught in the constructor and kept as a DataFileError instead of propagating, and lookup
 * failures are rethrown as IXRARIXException with the original error inside.
 */
namespace IXRARIX.Core.Units.Support
{
    using IXRARIX.Core.Utility;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    internal class UnitMap
    {
        /// <summary>
        /// One set per quantity type, filled once by a constructor. It stays null when loading
        /// failed, so queries assume ErrorReport is null.
        /// </summary>
        private List<QuantityUnitSet> mUnitSetList;
        private string mUnitMapPath;
        /// <summary>
        /// The file name serves both for locating the file in the data folders and for labelling
        /// the error report in either constructor.
        /// </summary>
        private static string UnitsMapFileName = "UnitMap.xml";

        /// <summary>
        /// Set only when a constructor catches a load failure, and null after a successful load.
        /// </summary>
        private DataFileError mErrorReport;

        // Holds a list of UnitOptions in the IXRARIX Unit Map

        internal UnitMap()
        {
            try
            {
                // The path lookup sits inside the try, but only an IXRARIXException from it or
                // from ReadFromXML is turned into the error report; other exception types leave
                // the constructor.
                mUnitMapPath = DataFolders.GetIXRARIXFilePath(UnitsMapFileName);
                // Get the list of possible UnitOptions
                mUnitSetList = this.ReadFromXML(mUnitMapPath);
            }
            catch (IXRARIXException ex)
            {
                mErrorReport = new DataFileError(UnitsMapFileName, true, false, ex, null);
            }

            return;
        }

        internal DataFileError ErrorReport
        {
            get
            {
                return mErrorReport;
            }
        }

        internal IEnumerable<QuantityUnit> QuantityUnits(ETUnit unitType)
        {
            // Flattens the options of every set whose quantity matches. If several sets share a
            // quantity, for example when the file repeats one of the embedded quantities, all of
            // their options are returned together.
            IEnumerable<QuantityUnit> options = this.mUnitSetList
                .Where(set => set.Quantity == unitType)
                .SelectMany(set => set.UnitOptions);
            Debugging.AssertCondition(options.Count() > 0, "There were no quanity units for the requested ETUnit.");

            return options;
        }

        internal QuantityUnit DefaultQuantityUnit(ETUnit unitType)
        {
            // Find returns the first matching set only, unlike QuantityUnits, which merges every
            // match.
            QuantityUnitSet set = mUnitSetList.Find(unitSet => unitSet.Quantity == unitType);
            Debugging.AssertObject(set, "Couldn't find a default quantity unit, because the unit map is missing the requested phys. quantity");

            QuantityUnit quantityUnit = set.DefaultQuantityUnit;
            Debugging.AssertObject(quantityUnit, "Couldn't find a default quantity unit, because the default QuantityUnit wasn't defined.");

            return quantityUnit;
        }

        internal double ConversionValue(ETUnit unitType, string specificUnit)
        {
            // If Single or the lookup throws, the catch rethrows, so this initial zero is never
            // returned.
            double value = 0.0;
            try
            {
                // Single() throws when the unit name is absent or repeated within the quantity.
                // That error is wrapped as a IXRARIXException, as is the assert failure for a
                // non-positive factor.
                value = mUnitSetList
                .Where(set => set.Quantity == unitType)
                .SelectMany(set => set.UnitOptions)
                .Where(q => q.SpecificUnit == specificUnit)
                .Select(q => q.ConversionValue)
                .Single();

                // A factor of zero or below would make InternalValue divide by zero or flip the
                // sign.
                Debugging.AssertCondition(value > 0.0, "The calculated conversion value was not greater than zero.");
            }
            catch (Exception e)
            {
                throw new IXRARIXException("The unit style data file contains an incorrect unit", e);
            }

            return value;
        }

        internal IEnumerable<string> UnitOptionNames(ETUnit physicalQuantity)
        {
            IEnumerable<string> unitOptions = new List<string>();
            try
            {
                // Single requires exactly one set for the quantity. Zero sets or a duplicated
                // quantity throws here, and the throw is wrapped below.
                unitOptions = this.mUnitSetList
                    .Where(u => u.Quantity == physicalQuantity)
                    .Select(u => u.UnitOptionNames)
                    .Single();
                Debugging.AssertCondition(unitOptions.Count() > 0, "The list of unit options was empty.");
            }
            catch (Exception e)
            {
                throw new IXRARIXException("There wasn't a good list of unit options for this physical quantity.", e);
            }

            return unitOptions;
        }

        internal double InternalValue(QuantityUnit quantityUnit, double vExternal)
        {
            // Converts by dividing by the factor. With the embedded curvature data, the unit
            // "1/ft" has factor 12, so an external 24 becomes 24 / 12 = 2.
            Debugging.AssertObject(quantityUnit, "The quantity unit was null.");
            Debugging.AssertCondition(quantityUnit.ConversionValue > 0, "The conversion factor wasn't valid.");

            return vExternal / quantityUnit.ConversionValue;
        }

        internal void WriteToXML()
        {
            // Always ends in an IXRARIXException, so the map is read-only at run time.
            Debugging.CheckCondition(false);
            throw new IXRARIXException("IXRARIX UnitMap data file can only be modified during a debug build, and only for a good reason.");
        }

        /// <summary>Reads the xml file.</summary>
        /// <param name="filePath">A String that holds the path to the file.</param>
        /// <returns>The list of physical quantity unit sets.</returns>
        private List<QuantityUnitSet> ReadFromXML(String filePath)
        {
            Debugging.AssertString(filePath, "filePath in ReadFromXML");
            try
            {
                // Only checks that ".xml" appears somewhere in the path, not that it is the
                // extension.
                Debugging.AssertCondition(filePath.Contains(".xml"), "The unit map's file extension was wrong.");
                // Read the entire XML file.
                XDocument unitMap = XDocument.Load(filePath);
                // Find the root element.
                XElement root = unitMap.Element("PhysicalQuantities");

                // These two quantities are not read from the file. They are merged into the loaded
                // document so that the query below treats them like file entries.
                String xmlMetric = @"<Root><PhysicalQuantity>
  <QuantityType>BENDING_STIFFNESS_UNIT</QuantityType>
  <UnitOption>
    <SpecificUnit>K-in^2</SpecificUnit>
    <ConversionValue>1</ConversionValue>
  </UnitOption>
  <UnitOption>
    <SpecificUnit>lb-in^2</SpecificUnit>
    <ConversionValue>1000</ConversionValue>
  </UnitOption>
  <UnitOption>
    <SpecificUnit>kN-m^2</SpecificUnit>
    <ConversionValue>0.002869814657301</ConversionValue>
  </UnitOption>
  <UnitOption>
    <SpecificUnit>N-m^2</SpecificUnit>
    <ConversionValue>2.869814657301464</ConversionValue>
  </UnitOption>
  <UnitOption>
    <SpecificUnit>K-ft^2</SpecificUnit>
    <ConversionValue>0.0069444444</ConversionValue>
  </UnitOption>
  <UnitOption>
    <SpecificUnit>lb-ft^2</SpecificUnit>
    <ConversionValue>6.944444444</ConversionValue>
  </UnitOption>
</PhysicalQuantity>
<PhysicalQuantity>
  <QuantityType>CURVATURE_UNIT</QuantityType>
  <UnitOption>
    <SpecificUnit>1/in</SpecificUnit>
    <ConversionValue>1</ConversionValue>
  </UnitOption>
  <UnitOption>
    <SpecificUnit>1/ft</SpecificUnit>
    <ConversionValue>12</ConversionValue>
  </UnitOption>
  <UnitOption>
    <SpecificUnit>1/mm</SpecificUnit>
    <ConversionValue>0.03937007874</ConversionValue> <!-- 1 / 25.4 -->
  </UnitOption>
  <UnitOption>
    <SpecificUnit>1/cm</SpecificUnit>
    <ConversionValue>0.3937007874</ConversionValue> <!-- 1 / 2.54 -->
  </UnitOption>
  <UnitOption>
    <SpecificUnit>1/m</SpecificUnit>
    <ConversionValue>39.37007874</ConversionValue> <!-- 1 / 0.0254 -->
  </UnitOption>
</PhysicalQuantity></Root>";

                // The embedded elements are added under the file's root before the query runs. If
                // the file also defines either quantity type, that type ends up with two sets.
                foreach (XElement element in XDocument.Parse(xmlMetric).Root.Elements("PhysicalQuantity"))
                {
                    root.Add(element);
                }

                // Each PhysicalQuantity yields its QuantityType text and its UnitOption elements.
                // A missing QuantityType makes Value throw on null, which the catch wraps.
                var generatedUnits =
                    from c in unitMap.Descendants("PhysicalQuantity")
                    select new
                    {
                        name = c.Element("QuantityType").Value,
                        optList = c.Descendants("UnitOption")
                    };

                List<QuantityUnitSet> unitSetList = new List<QuantityUnitSet>();
                foreach (var unitType in generatedUnits)
                {
                    // Enum.Parse is case-sensitive here, and a type name that is not an ETUnit
                    // member throws.
                    ETUnit quantity = (ETUnit)Enum.Parse(typeof(ETUnit), unitType.name);
                    List<QuantityUnit> internalUnitList = new List<QuantityUnit>();
                    foreach (var unitOption in unitType.optList)
                    {
                        // A UnitOption missing either child element throws on null.
                        String unit = unitOption.Element("SpecificUnit").Value;
                        String factor = unitOption.Element("ConversionValue").Value;

                        // Allow scientific notation.
                        NumberStyles style = NumberStyles.Any;

                        // The one and only global-independent formatter.
                        CultureInfo culture = CultureInfo.InvariantCulture;
                        // NumberStyles.Any with the invariant culture accepts exponents, signs and
                        // thousands separators, and always uses a period as the decimal point. For
                        // example, "0.0069444444" reads the same whatever the machine's locale is.
                        double conversionValue = double.Parse(factor, style, culture);

                        // Build the QuantityUnit out of the SpecificUnit and ConversionValue items.
                        QuantityUnit quantityUnit = new QuantityUnit(unit, conversionValue, quantity);
                        internalUnitList.Add(quantityUnit);
                    }

                    QuantityUnitSet unitSet = new QuantityUnitSet(quantity, internalUnitList);
                    unitSetList.Add(unitSet);
                }

                Debugging.AssertObject(unitSetList, "unitSetList in UnitMap");
                // The set count must match the number of ETUnit names, so the file plus the two
                // embedded quantities must together supply exactly that many sets.
                Debugging.AssertCondition(unitSetList.Count == Enum.GetNames(typeof(ETUnit)).Length, "unitSetList is wrong size");
                return unitSetList;
            }
            catch (Exception ex)
            {
                // Every parse, lookup or format error becomes one IXRARIXException, and the
                // constructor catches it to build the error report.
                throw new IXRARIXException("Reading the Unit Map XML file failed", ex);
            }
        }

        internal UnitMap(Stream s)
        {
            try
            {
                // No path exists for a stream source, and the error report still uses the standard
                // file name.
                mUnitMapPath = null;
                mUnitSetList = this.ReadFromXML(s);
            }
            catch (IXRARIXException ex)
            {
                mErrorReport = new DataFileError(UnitMap.UnitsMapFileName, true, false, ex, null);
            }

            return;
        }

        /// <summary>
        /// Same parsing as the path overload except that nothing is merged in. A stream must
        /// therefore contain every quantity itself, including bending stiffness and curvature, to
        /// meet the count check below.
        /// </summary>
        private List<QuantityUnitSet> ReadFromXML(Stream s)
        {
            Debugging.AssertObject(s, "stream in ReadFromXML");
            try
            {
                // Read the entire XML file.
                XDocument doc = XDocument.Load(s);

                var generatedUnits =
                    from c in doc.Descendants("PhysicalQuantity")
                    select new
                    {
                        name = c.Element("QuantityType").Value,
                        optList = c.Descendants("UnitOption")
                    };

                List<QuantityUnitSet> unitSetList = new List<QuantityUnitSet>();
                foreach (var unitType in generatedUnits)
                {
                    ETUnit quantity = (ETUnit)Enum.Parse(typeof(ETUnit), unitType.name);
                    List<QuantityUnit> internalUnitList = new List<QuantityUnit>();
                    foreach (var unitOption in unitType.optList)
                    {
                        String unit = unitOption.Element("SpecificUnit").Value;
                        String factor = unitOption.Element("ConversionValue").Value;

                        // Allow scientific notation.
                        NumberStyles style = NumberStyles.Any;

                        // The one and only global-independent formatter.
                        CultureInfo culture = CultureInfo.InvariantCulture;
                        double conversionValue = double.Parse(factor, style, culture);

                        // Build the QuantityUnit out of the SpecificUnit and ConversionValue items.
                        QuantityUnit quantityUnit = new QuantityUnit(unit, conversionValue, quantity);
                        internalUnitList.Add(quantityUnit);
                    }

                    QuantityUnitSet unitSet = new QuantityUnitSet(quantity, internalUnitList);
                    unitSetList.Add(unitSet);
                }

                Debugging.AssertObject(unitSetList, "unitSetList in UnitMap");
                // Here the stream alone must supply as many sets as ETUnit has names.
                Debugging.AssertCondition(unitSetList.Count == Enum.GetNames(typeof(ETUnit)).Length, "unitSetList is wrong size");
                return unitSetList;
            }
            catch (Exception ex)
            {
                throw new IXRARIXException("Reading the Unit Map XML file failed", ex);
            }
        }
    }
}
