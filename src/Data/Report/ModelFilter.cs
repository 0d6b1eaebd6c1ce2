/*
 * Holds a report's model-object filter choice and its name filter. It saves and restores them
 * either as binary, with a version number before and after the data, or as XML child elements.
 * Copy and both Read methods overwrite the settings of an existing instance instead of building a
 * new one.
 */
using IXRARIX.Core.Utility;
using System.IO;
using System.Xml.Linq;

namespace IXRARIX.Data.Report
{
    public class ModelFilter
    {
        public ModelFilter()
        {
            FilterSetting = ModelObjectFilter.ShowAll;
            NameFilter = new NameFilter();
        }
        public void Copy(ModelFilter toCopy)
        {
            FilterSetting = toCopy.FilterSetting;
            NameFilter = new NameFilter(toCopy.NameFilter);//create new object so that existing UI elements aren't directly connected.
        }
        private ModelObjectFilter mFilterSetting;
        public ModelObjectFilter FilterSetting
        {
            get
            {
                return mFilterSetting;
            }
            set
            {
                mFilterSetting = value;
            }
        }
        /// <summary>
        /// Only ShowSelected maps to the unnamed ShowSelected; every other setting shows all
        /// unnamed objects.
        /// </summary>
        public UnnamedObjectFilter UnnamedFilterSetting => FilterSetting == ModelObjectFilter.ShowSelected ? UnnamedObjectFilter.ShowSelected : UnnamedObjectFilter.ShowAll;
        private NameFilter mNameFilter;
        public NameFilter NameFilter
        {
            get
            {
                return mNameFilter;
            }
            set
            {
                mNameFilter = value;
            }
        }

        public void Write(BinaryWriter stream)
        {
            // The same version is written before and after the fields. Read checks both copies, so
            // the field order here and in Read must match exactly.
            const int version = 20151030;
            stream.Write(version);

            stream.Write((int)FilterSetting);
            NameFilter.Write(stream);

            stream.Write(version);
        }
        public void Read(BinaryReader stream)
        {
            // Returns the version it read; DoubleCheckVersion later compares the trailing copy
            // against it.
            int v = Core.Interfaces.ReadFile.CheckVersion(stream, "ModelFilter", 20151030);

            FilterSetting = (ModelObjectFilter)stream.ReadInt32();
            // Reads into the existing NameFilter rather than replacing it, so it must already be
            // set.
            NameFilter.Read(stream);

            Core.Interfaces.ReadFile.DoubleCheckVersion(stream, v);
        }
        
        public XElement Write(XElement xModelFilter)
        {
            xModelFilter.WriteEnum("FilterSetting", this.FilterSetting);
            XElement xNameFilter = new XElement("NameFilter");
            this.NameFilter.WriteXML(xNameFilter);
            xModelFilter.Add(xNameFilter);
            return xModelFilter;
        }
        public void Read(XElement xModelFilter)
        {
            this.FilterSetting = xModelFilter.ParseEnum("FilterSetting", ModelObjectFilter.ShowAll, true);
            // Element returns null when there is no NameFilter child, and ReadXML receives that
            // null as it is.
            this.NameFilter.ReadXML(xModelFilter.Element("NameFilter"));
        }
    }
}
