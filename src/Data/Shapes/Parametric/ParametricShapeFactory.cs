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
            static readonly Type[] paraTypes = 
            {
                typeof(RectangleShape),
                typeof(RectangleShell),
                typeof(ConcentricRectangles),
                typeof(HorizontalRectangles),
                typeof(UniformHorizontalRectangles),
                typeof(EquispacedHorizontalRectangles),
                typeof(CircleShape),
                typeof(SquareShape),
                typeof(Pentagon),
                typeof(Hexagon),
                typeof(Heptagon),
                typeof(Octagon),
                typeof(Nonagon),
                typeof(Decagon),
                typeof(TeeShape),
                typeof(IShape),
                typeof(UTubeShape),
                typeof(YTubeShape),
                typeof(ZeeShape),
                typeof(LadderShape),
                typeof(MultiRectangleShape),
                typeof(XTubeShape),
                typeof(TubeShape),
                typeof(TwoLegShape),
                typeof(RectTubeShape),
                typeof(OctagonalTubeShape),
                typeof(OctStar),
                typeof(DString),
                typeof(HexString),
                typeof(OctString),
                typeof(CircleWithAddedChord),
                typeof(CircleWithTwoChords),
                typeof(ThickCircleWithChord),
                typeof(CircleWithAddedWedge),
                typeof(CircularArcShape),
                typeof(EllipseShape),
                typeof(PipeSectionShape)
             };
        }
    }

}
