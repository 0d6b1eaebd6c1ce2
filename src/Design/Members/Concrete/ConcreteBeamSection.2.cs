using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Imperial;
using IXRARIX.Design.Members.Model;

namespace IXRARIX.Design.Members.Concrete
{
}
