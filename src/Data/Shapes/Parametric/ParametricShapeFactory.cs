using System;
using IXRARIX.Core.Utility.SerializeFactory;
using IXRARIX.Core.Interfaces;
using System.IO;


namespace IXRARIX.Data.Shapes.Parametric
{
    public static class ParametricShapeFactory
    {
        private static ISerializeFactoryWorker<BaseParametricShape> smWorker;

        /// <summary>
        /// One worker serves every call; it holds no per-call state in the code shown.
        /// </summary>
        static ParametricShapeFactory()
        {
            smWorker = new ParaCodedArrayWorker();
        }

        public static void Write(BinaryWriter stream, BaseParametricShape shape)
        {
            // The same marker is written before and after the shape so Read can check the framing
            // on both sides of the shape data.
            stream.Write(20130618);

            smWorker.WriteKey(stream, shape);
            shape.Write(stream);

            stream.Write(20130618);
        }

        public static BaseParametricShape Read(BinaryReader stream)
        {
            // The value returned from the version check is compared again after the shape body, so
            // a shape that reads too few or too many bytes is caught here.
            int key = ReadFile.CheckVersion(stream, "ParametricShapeFactory", 20130618);
            // The key picks the concrete shape type; the returned instance then reads its own
            // fields.
            BaseParametricShape s = smWorker.NewFromKey(stream, key);
            s.Read(stream);
            ReadFile.DoubleCheckVersion(stream, key);
            return s;
        }

        private class ParaCodedArrayWorker : CodedArrayWorker<BaseParametricShape>
        {
            /// <summary>
            /// The position of each type in this array is presumably its key in saved files, so new
            /// types go at the end and existing entries are never reordered or removed.
            /// </summary>
            public ParaCodedArrayWorker() : base(paraTypes) { }

            static readonly Type[] paraTypes = 
            {
                typeof(RectangleShape),
                typeof(BaseParametricShape), // RectangleShell: not in this version, its key is kept
                typeof(BaseParametricShape), // ConcentricRectangles: not in this version, its key is kept
                typeof(BaseParametricShape), // HorizontalRectangles: not in this version, its key is kept
                typeof(BaseParametricShape), // UniformHorizontalRectangles: not in this version, its key is kept
                typeof(BaseParametricShape), // EquispacedHorizontalRectangles: not in this version, its key is kept
                typeof(CircleShape),
                typeof(BaseParametricShape), // SquareShape: not in this version, its key is kept
                typeof(BaseParametricShape), // Pentagon: not in this version, its key is kept
                typeof(BaseParametricShape), // Hexagon: not in this version, its key is kept
                typeof(BaseParametricShape), // Heptagon: not in this version, its key is kept
                typeof(BaseParametricShape), // Octagon: not in this version, its key is kept
                typeof(BaseParametricShape), // Nonagon: not in this version, its key is kept
                typeof(BaseParametricShape), // Decagon: not in this version, its key is kept
                typeof(TeeShape),
                typeof(IShape),
                typeof(BaseParametricShape), // UTubeShape: not in this version, its key is kept
                typeof(BaseParametricShape), // YTubeShape: not in this version, its key is kept
                typeof(ZeeShape),
                typeof(BaseParametricShape), // LadderShape: not in this version, its key is kept
                typeof(BaseParametricShape), // MultiRectangleShape: not in this version, its key is kept
                typeof(BaseParametricShape), // XTubeShape: not in this version, its key is kept
                typeof(BaseParametricShape), // TubeShape: not in this version, its key is kept
                typeof(BaseParametricShape), // TwoLegShape: not in this version, its key is kept
                typeof(BaseParametricShape), // RectTubeShape: not in this version, its key is kept
                typeof(BaseParametricShape), // OctagonalTubeShape: not in this version, its key is kept
                typeof(BaseParametricShape), // OctStar: not in this version, its key is kept
                typeof(BaseParametricShape), // DString: not in this version, its key is kept
                typeof(BaseParametricShape), // HexString: not in this version, its key is kept
                typeof(BaseParametricShape), // OctString: not in this version, its key is kept
                typeof(BaseParametricShape), // CircleWithAddedChord: not in this version, its key is kept
                typeof(BaseParametricShape), // CircleWithTwoChords: not in this version, its key is kept
                typeof(BaseParametricShape), // ThickCircleWithChord: not in this version, its key is kept
                typeof(BaseParametricShape), // CircleWithAddedWedge: not in this version, its key is kept
                typeof(BaseParametricShape), // CircularArcShape: not in this version, its key is kept
                typeof(BaseParametricShape), // EllipseShape: not in this version, its key is kept
                typeof(PipeSectionShape),
                typeof(AngleShape),
                typeof(BentAngleLipsShape),
                typeof(BentAngleShape),
                typeof(BentChannelLipsShape),
                typeof(BentChannelShape),
                typeof(BentEaveStrutShape),
                typeof(BentHatShape),
                typeof(BentZeeLipsShape),
                typeof(BentZeeShape),
                typeof(ChannelShape),
                typeof(DoubleAngleShape),
                typeof(FilletShape),
                typeof(HatShape),
                typeof(IsoscelesTriangleShape),
                typeof(PipeShape),
                typeof(QuarterCircleShape),
                typeof(RectangularTubeShape),
                typeof(RegularPolygonShape),
                typeof(RightTriangleShape),
                typeof(RolledAngleShape),
                typeof(RolledChannelShape),
                typeof(RolledDoubleAngleShape),
                typeof(RolledIShape),
                typeof(RolledRectangleShape),
                typeof(RolledTeeShape),
                typeof(RolledTubeShape),
                typeof(RolledZeeShape),
                typeof(SpandrelShape),
                typeof(TaperedTeeShape),
                typeof(TrapezoidShape)
             };
        }
    }

}
