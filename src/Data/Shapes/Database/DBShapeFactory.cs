using System;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Database.Builders;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility.SerializeFactory;


namespace IXRARIX.Data.Shapes.Database
{
    /// <summary>
    /// Serialization factory
    /// </summary>
    public static class DBShapeFactory
    {
        /// <summary>
        /// Serialization worker
        /// </summary>
        private static ISerializeFactoryWorker<DB_Base> smWorker;

        /// <summary>
        /// serialization writing
        /// </summary>
        public static void Write(BinaryWriter stream, DB_Base shape)
        {
            // To uniquely identify file, since someone may try to open a dstl or other
            // binary file.  Version number may be used in future.            
            stream.Write(20170313); // ShapeComponentHandler.FileVersion = 20170313

            // write the custom shape properties before writing the shape properties so
            // user settings are kept even if shape can't be found
            stream.Write(shape.Path);

            // store the shape data in a block so it can be skipped easily if the shape can't be loaded
            ReadFile.WriteBlock(stream, block =>
                {
                    // The key is written ahead of the builder data so that reading can create the
                    // right shape type from it before any shape fields are parsed.
                    smWorker.WriteKey(stream, shape);
                    shape.ToBuilder().Write(stream);
                });

            // repeat the file version to do an accurate version check, in the offset the
            // stream stated.
            stream.Write(20170313); // ShapeComponentHandler.FileVersion = 20170313
        }

        /// <summary>
        /// serialization reading
        /// </summary>
        public static DB_Base Read(BinaryReader stream)
        {
            // first check if the file is of the correct type
            // we only have one version right now, so don't worry about making this conversion general
            var fileVersion = ReadFile.CheckVersion(stream, "DBShapeFactory", 20170313);
            // Versions older than 20170313 were stored without the path and block wrapper, so for
            // them the key and shape data are read directly from the stream.
            DB_Base shape = fileVersion >= 20170313 ? ReadCurrent(stream, fileVersion) :
                                                                  ReadKeyAndShape(stream, fileVersion);

            // if the file still reads in its entirety properly, return it
            ReadFile.DoubleCheckVersion(stream, fileVersion);
            return shape;
        }

        /// <summary>
        /// Mirrors Write: first the path, then the block holding key and shape data. Changing
        /// either order breaks every saved file.
        /// </summary>
        private static DB_Base ReadCurrent(BinaryReader stream, int fileVersion)
        {
            // first read back all the "custom" data like the shape path
            var path = stream.ReadString();

            // read the rest of the shape data if the shape still exists in the database, or if there is a database available
            var dbShape = ShapeDatabase.DB.FindShapeByPath(path, false);
            // The block is parsed only when the path still resolves in the database. The block
            // wrapper is what lets an unresolved shape be passed over without losing the place in
            // the stream.
            return ReadFile.ReadBlock(stream, dbShape != null, block => ReadKeyAndShape(block, fileVersion), dbShape);
        }

        private static DB_Base ReadKeyAndShape(BinaryReader stream, int fileVersion)
        {
            // NewFromKey gives back a shared default instance, so its data is read into a builder
            // and a new shape is built from that. The default itself is never filled in.
            var builder = smWorker.NewFromKey(stream, fileVersion).ToBuilder();
            builder.Read(stream);
            return (DB_Base)builder.ToShape();
        }

        /// <summary>
        /// Creates new 'default' shape (does not make a clone) from a shape
        /// This is used in upgrading a database
        /// Usually used for these other shapes, these classes should be incorporated into database shapes
        /// instead of depending on circular class definitions.
        /// </summary>
        /// <param name="t">type of shape</param>
        /// <returns>Filled in shape</returns>
        public static DB_Base GetDefault(Type t)
        {
            // Each type returns its single shared Default, not a new object. A new shape type
            // needs its own entry here, or reading it ends in the exception below.
            if (t == typeof (DB_AnalysisBlob))
                return DB_AnalysisBlob.Default;
            if (t == typeof(DB_Angle))
                return DB_Angle.Default;
            if (t == typeof(DB_Channel))
                return DB_Channel.Default;
            if (t == typeof(DB_Circle))
                return DB_Circle.Default;
            if (t == typeof(DB_DoubleAngle))
                return DB_DoubleAngle.Default;
            if (t == typeof(DB_Glulam))
                return DB_Glulam.Default;
            if (t == typeof(DB_IShape))
                return DB_IShape.Default;
            if (t == typeof(DB_Pipe))
                return DB_Pipe.Default;
            if (t == typeof(DB_Post))
                return DB_Post.Default;
            if (t == typeof(DB_Rebar))
                return DB_Rebar.Default;
            if (t == typeof(DB_Rectangle))
                return DB_Rectangle.Default;
            if (t == typeof(DB_RectangularTube))
                return DB_RectangularTube.Default;
            if (t == typeof(DB_Rod))
                return DB_Rod.Default;
            if (t == typeof(DB_SawnLumber))
                return DB_SawnLumber.Default;
            if (t == typeof(DB_SCL))
                return DB_SCL.Default;
            if (t == typeof(DB_Tee))
                return DB_Tee.Default;
            if (t == typeof(DB_Zee))
                return DB_Zee.Default;
            if (t == typeof(DB_VirtualJoistGirder))
                return DB_VirtualJoistGirder.Default;
            if (t == typeof(DB_CFS))
                return DB_CFS.Default;
            throw new IXRARIXException("Unknown database shape type.");
        }

        /// <summary>
        /// static ctor
        /// </summary>
        static DBShapeFactory()
        {
            // Assigned in the static constructor, so the worker exists before any Write or Read
            // runs.
            smWorker = new DBArrayWorker();
        }

        /// <summary>
        /// Worker which maps the database shape types to their keys
        /// </summary>
        private class DBArrayWorker : CodedArrayWorker<DB_Base>
        {
            public DBArrayWorker() : base(dbTypes) { }

            private static Type[] dbTypes;

            protected override DB_Base CreateInstance(Type type) 
            { 
                // Keys resolve to the shared defaults; callers turn them into builders before
                // changing any values.
                return GetDefault(type); 
            }

            /// <summary>
            /// static ctor
            /// </summary>
            static DBArrayWorker()
            {
                dbTypes = new Type[]
                {
                    typeof (DB_AnalysisBlob),
                    typeof (DB_Angle),
                    typeof (DB_Channel),
                    typeof (DB_Circle),
                    typeof (DB_DoubleAngle),
                    typeof (DB_Glulam),
                    typeof (DB_IShape),
                    typeof (DB_Pipe),
                    typeof (DB_Post),
                    typeof (DB_Rebar),
                    typeof (DB_Rectangle),
                    typeof (DB_RectangularTube),
                    typeof (DB_Rod),
                    typeof (DB_SawnLumber),
                    typeof (DB_SCL),
                    typeof (DB_Tee),
                    typeof (DB_Zee),
                    typeof (DB_VirtualJoistGirder),
                    typeof (DB_CFS)
                }; 
            }
        }
    }
}
