/*
 * Holds a chosen user pressure load together with the width and height of the span it applies to
 * and a sign flag, and formats and serializes them. The With methods return a new helper with one
 * value changed, while the Width, Height and ReverseSign setters change the instance in place.
 * Write and the stream constructor form a pair: a version marker, an IsNone flag and, only when a
 * load is present, the load, width, height and sign, then the marker again. Reading compares the
 * stored load with the database definition of the same name and keeps the database one, warning
 * the project when they differ.
 */
using IXRARIX.Core;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Data.Load.ASCE7;
using System.IO;
namespace IXRARIX.VisualAnalysis.Data.Loads
{
    public class UserLoadHelper
    {
        /// <summary>
        /// Used for both width and height by DummyHelper and when a file holds no load; 120 inches
        /// is 10 feet.
        /// </summary>
        public const double DefaulDimension = 120; //[in]

        private UserLoad mUserLoad;
        private double mWidth;
        private double mHeight;
        private bool mReverseSign;

        #region Constructors

        /// <summary>
        /// A single shared instance, so a change through its setters is seen by every holder; the
        /// With methods leave it unchanged.
        /// </summary>
        public static readonly UserLoadHelper DummyHelper = new UserLoadHelper(UserLoad.None, DefaulDimension, DefaulDimension, false);

        public UserLoadHelper(UserLoad userLoad, double width, double height, bool reverse)
        {
            // Only the load is checked; width and height are stored without any range check.
            IXRARIX.Core.Utility.Debugging.AssertObject(userLoad, "userLoad");
            mUserLoad = userLoad;
            mWidth = width;
            mHeight = height;
            mReverseSign = reverse;
        }
        #endregion

        #region Public Methods

        public UserLoadHelper WithUserLoad(UserLoad userLoad)
        {
            return new UserLoadHelper(userLoad, mWidth, mHeight, mReverseSign);
        }

        public UserLoadHelper WithWidth(double width)
        {
            return new UserLoadHelper(mUserLoad, width, mHeight, mReverseSign);
        }
        
        public UserLoadHelper WithHeight(double height)
        {
            return new UserLoadHelper(mUserLoad, mWidth, height, mReverseSign);
        }
        
        public UserLoadHelper WithReverse(bool reverseSign)
        {
            return new UserLoadHelper(mUserLoad, mWidth, mHeight, reverseSign);
        }

        public bool IsNone
        {
            get
            {
                return mUserLoad == UserLoad.None;
            }
        }

        public UserLoad UserLoad
        {
            get
            {
                return mUserLoad;
            }
        }

        public double Sign
        {
            get
            {
                // Sign is -1 when reversed and 1 otherwise.
                if (mReverseSign)
                    return -1;

                return 1;
            }
        }

        public string Name
        {
            get
            {
                return mUserLoad.Name;
            }
        }

        public double PressureMagnitude
        {
            get
            {
                return mUserLoad.Magnitude;
            }
        }

        /// <summary>
        /// Avg width of the span this load is to be applied to [inch]
        /// </summary>
        public double Width
        {
            get
            {
                return mWidth;
            }
            set
            {
                mWidth = value;
            }
        }

        /// <summary>
        /// Avg height of the span this load is to be applied to [inch]
        /// </summary>
        public double Height
        {
            get
            {
                return mHeight;
            }
            set
            {
                mHeight = value;
            }
        }

        public bool ReverseSign
        {
            get
            {
                return mReverseSign;
            }
            set
            {
                mReverseSign = value;
            }
        }
        #endregion

        /// <summary>
        /// useHeight takes precedence and also prints the width, giving "Name, pressure, W= width,
        /// H= height"; with only useWidth the height is left out, and with neither only the name is
        /// returned, a null name becoming an empty string. The width form has two spaces after the
        /// first comma.
        /// </summary>
        public string Formatted(bool useWidth, bool useHeight)
        {
            string pressureText = Unit.show(
                ETUnit.PRESSURE_UNIT,
                PressureMagnitude,
                ETUnitFormat.NICE_UNIT,
                -1,
                ETShowUnit.SHOW_UNIT);

            string widthText = Unit.show(
                ETUnit.LENGTH_LARGE_UNIT,
                Width,
                ETUnitFormat.NICE_UNIT,
                -1,
                ETShowUnit.SHOW_UNIT);

            if (useHeight)
            {
                string heightText = Unit.show(
                    ETUnit.LENGTH_LARGE_UNIT,
                    Height,
                    ETUnitFormat.NICE_UNIT,
                    -1,
                    ETShowUnit.SHOW_UNIT);

                return Name + ", " + pressureText + ", W= " + widthText + ", H= " + heightText;
            }
            else if (useWidth)
            {
                return Name + ",  " + pressureText + ", W= " + widthText;
            }
            else
            {
                return Name ?? "";
            }
        }
        public void Write(BinaryWriter stream)
        {
            const int StreamVersion = 20170110;
            // The marker is written before and after the body so the reader can confirm it
            // consumed exactly as many bytes as were written.
            stream.Write(StreamVersion);

            stream.Write(IsNone);
            // A None helper writes nothing more, and the reader restores the default dimensions
            // and an unreversed sign.
            if (IsNone == false)
            {
                mUserLoad.Write(stream);
                stream.Write(mWidth);
                stream.Write(mHeight);
                stream.Write(mReverseSign);
            }

            stream.Write(StreamVersion);
        }
        public UserLoadHelper(BinaryReader stream, IReadReference project)
        {
            // The version returned here selects which of the layouts below is read.
            int StreamVersion = ReadFile.CheckVersion(stream, "UserLoadHelper", 20170110);

            if (StreamVersion >= 20170110)
            {
                bool nullObject = stream.ReadBoolean();
                if (nullObject)
                {
                    mUserLoad = UserLoad.None;
                    mWidth = DefaulDimension;
                    mHeight = DefaulDimension;
                    mReverseSign = false;
                }
                else
                {
                    var readUserLoad = new UserLoad(stream);
                    // The stored load is matched by name against UserLoadDatabase. When found and
                    // different, the database definition replaces the stored one and a warning is
                    // set; when not found, the stored load is kept as read.
                    var dbVersion = UserLoadDatabase.DB.FindLoadByName(readUserLoad);
                    if (dbVersion != null && readUserLoad != dbVersion)
                    {
                        project.SetWarning($"The ASCE 7 Load '{readUserLoad.Name}' saved in the project file does not match the Database load definition.\r\n" +
                            $"\nThe load has been updated to match the database definition. Please check your results carefully.");
                    }

                    mUserLoad = dbVersion ?? readUserLoad;
                    mWidth = stream.ReadDouble();
                    mHeight = stream.ReadDouble();
                    mReverseSign = stream.ReadBoolean();
                }
            }
            else
            {
                // The older layouts always carry width, height and sign. The oldest one holds a
                // string in place of the load, which is discarded and leaves the load None, plus
                // an extra double after the sign that is also read and discarded. These layouts
                // get no database check.
                if (StreamVersion < 20170106)
                {
                    string version = stream.ReadString();
                    mUserLoad = UserLoad.None;
                }
                else
                {
                    mUserLoad = new UserLoad(stream);
                }

                mWidth = stream.ReadDouble();
                mHeight = stream.ReadDouble();

                mReverseSign = stream.ReadBoolean();

                if (StreamVersion < 20170106)
                {
                    double Umax = stream.ReadDouble();
                }
            }

            // Reads the trailing marker and compares it with the version read at the start.
            ReadFile.DoubleCheckVersion(stream, StreamVersion);
        }
    }
}
