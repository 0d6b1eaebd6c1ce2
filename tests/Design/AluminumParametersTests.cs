using System.IO;
using IXRARIX.Design.Members;
using IXRARIX.Design.Members.Aluminum;
using Xunit;

namespace ConcreteBending.Tests.Design
{
    public class AluminumParametersTests
    {
        public AluminumParametersTests() => ConcreteBending.Tests.Data.Databases.InitializeUnits();

        [Fact]
        public void FactoryWriteThenReadGivesTheAluminumBuilderBack()
        {
            var builder = (AluminumParameters.Builder)ParameterFactory.Create(DesignParameterCriteria.Default, MemberDesignType.Aluminum);
            builder.Specification = SpecificationLevel.Allowable;
            builder.MaterialOverrides = builder.MaterialOverrides.WithFty(30.0).WithFcyWeld(12.0);

            var memory = new MemoryStream();
            ParameterFactory.Write(new BinaryWriter(memory), builder);
            memory.Position = 0;
            var read = ParameterFactory.Read(new BinaryReader(memory), null);

            var aluminum = Assert.IsType<AluminumParameters.Builder>(read);
            Assert.Equal(MemberDesignType.Aluminum, aluminum.DesignType);
            Assert.Equal(SpecificationLevel.Allowable, aluminum.Specification);
            Assert.Equal("ADM 2020 ASD", aluminum.SpecificationName);
            Assert.Equal(30.0, aluminum.MaterialOverrides.Fty);
            Assert.Equal(12.0, aluminum.MaterialOverrides.FcyWeld);
            Assert.Null(aluminum.MaterialOverrides.Ftu);
            Assert.True(aluminum.HasOverrides);
            Assert.Equal(builder.ToImmutable(), aluminum.ToImmutable());
            Assert.Equal(memory.Length, memory.Position);

            var design = (IXRARIX.Data.Materials.IAluminum)aluminum.MakeDesignMaterial(IXRARIX.Data.Materials.Aluminum.Default);
            Assert.Equal(30.0, design.Fty);
            Assert.Equal(IXRARIX.Data.Materials.Aluminum.Default.Ftu, design.Ftu);
        }
    }
}
