/*
 * Pairs a layer name with tooltip text as an immutable value. Both strings pass through the
 * AssertString debugging check at construction and cannot change afterwards.
 */
namespace IXRARIX.Data
{
    public class CadLayer
    {
        private readonly string mLayerName;
        private readonly string mLayerToolTip;
        public string LayerName
        {
            get
            {
                return mLayerName;
            }
        }
        public string LayerToolTip
        {
            get
            {
                return mLayerToolTip;
            }
        }
        public CadLayer(string layerName, string layerToolTip)
        {
            IXRARIX.Core.Utility.Debugging.AssertString(layerName, "layerName sent to CadLayer");
            IXRARIX.Core.Utility.Debugging.AssertString(layerToolTip, "layerToolTip sent to CadLayer");
            mLayerName = layerName;
            mLayerToolTip = layerToolTip;
        }
    }
}
