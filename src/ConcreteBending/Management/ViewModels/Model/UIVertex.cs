/*
 * Wraps a Vertex for property-grid editing in the same way as the beam view model. A name change
 * goes into a cloned template, while position edits are held by the UILocation over the same
 * vertex. Template combines the two sources, and ClearTemplates drops both.
 */
using System.ComponentModel;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Data;

namespace IXRARIX.ConcreteBending.Management.ViewModels.Model
{
    [DisplayName("Vertex")]
    public class UIVertex : UIObject
    {
        private Vertex mWrappedVertex;

        /// <summary>
        /// Pending edited clone, or null. It is filled by Name or borrowed from the location's
        /// template.
        /// </summary>
        private Vertex mTemplate;

        private UILocation mLocation;

        public UIVertex(Vertex v)
        {
            mWrappedVertex = v;
            mTemplate = null;
            mLocation = new UILocation(v, "Vertex");
        }

        [Category("General")]
        public string Name
        {
            get { return mWrappedVertex.Name; }
            set
            {
                // Setting the current name drops any pending edit; a different name makes a clone
                // that carries only the new name.
                mTemplate = null;

                if (value != Name)
                {
                    mTemplate = mWrappedVertex.Clone();
                    mTemplate.Name = value;
                }
            }
        }

        public UILocation Location
        {
            get { return mLocation; }
        }

        [Browsable(false)]
        public Vertex WrappedVertex
        {
            get { return mWrappedVertex; }
        }

        [Browsable(false)]
        public Vertex Template
        {
            get
            {
                // With no name edit, the location's template stands in, cast to Vertex; a template
                // of another type gives null. Once borrowed it is cached here until
                // ClearTemplates.
                if (mTemplate == null && mLocation.Template != null)
                {
                    mTemplate = mLocation.Template as Vertex;
                }

                return mTemplate;
            }
        }

        public void ClearTemplates()
        {
            mTemplate = null;
            mLocation.Template = null;
        }
    }
}
