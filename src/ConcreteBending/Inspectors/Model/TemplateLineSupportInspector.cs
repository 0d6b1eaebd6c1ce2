/*
 * Single-object inspector for a template line support: when it is modified, any pending template
 * is applied to the wrapped view model through Update, and then base handling runs.
 */
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Management.ViewModels.Model;
using IXRARIX.UI.Inspector;

namespace IXRARIX.ConcreteBending.Inspectors.Model
{
    public class TemplateLineSupportInspector : SingleInspector
    {
        UITemplateLineSupport mUIWall;

        public TemplateLineSupportInspector(UITemplateLineSupport uiMember)
            : base(uiMember)
        {
            mUIWall = uiMember;
        }

        public override void OnObjectsModified()
        {
            if (mUIWall.Template != null)
                mUIWall.Update(mUIWall.Template);

            base.OnObjectsModified();
        }
    }
}
