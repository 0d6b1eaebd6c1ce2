using IXRARIX.Data.Materials;
using IXRARIX.Design.Members.Results;

namespace IXRARIX.Design.Members.Concrete
{
}
