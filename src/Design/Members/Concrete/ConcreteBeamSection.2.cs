using IXRARIX.Core.Utility;
using IXRARIX.Design.Members.Model;

namespace IXRARIX.Design.Members.Concrete
{
}
