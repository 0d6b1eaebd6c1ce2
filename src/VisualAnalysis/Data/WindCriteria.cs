/*
 * Holds an immutable set of wind inputs (ground elevation, mean roof height, wind speed and gust
 * factor) that is changed only by building copies. Each With method returns a new instance with
 * one value replaced, typically starting from Default. Instances are written to and read from a
 * binary stream between two version markers. Two instances compare equal when all four values
 * match within tolerance.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Data;
using IXRARIX.Core.Utility;

using System;
using System.IO;


namespace IXRARIX.VisualAnalysis.Data
{
    public class WindCriteria
    {
        readonly double mGroundElevation;
        readonly double mMeanRoofHeight;
        readonly double mWindSpeed;
        readonly double mGustFactor;

        /// <summary>
        /// Shared starting values; the With methods return new instances and leave this one
        /// unchanged.
        /// </summary>
        public static WindCriteria Default = new WindCriteria(0, 120, 105, 0.85);

        private WindCriteria(double groundElevation, double meanRoofHeight, double windSpeed, double gustFactor)
        {
            mGroundElevation = groundElevation;
            mMeanRoofHeight = meanRoofHeight;
            mWindSpeed = windSpeed;
            mGustFactor = gustFactor;
        }

        public WindCriteria WithGroundElevation(double groundElevation)
        {
            return new WindCriteria(groundElevation, MeanRoofHeight, WindSpeed, GustFactor);
        }
        public WindCriteria WithMeanRoofHeight(double meanRoofHeight)
        {
            return new WindCriteria(GroundElevation, meanRoofHeight, WindSpeed, GustFactor);
        }
        public WindCriteria WithWindSpeed(double windSpeed)
        {
            return new WindCriteria(GroundElevation, MeanRoofHeight, windSpeed, GustFactor);
        }
        public WindCriteria WithGustFactor(double gustFactor)
        {
            return new WindCriteria(GroundElevation, MeanRoofHeight, WindSpeed, gustFactor);
        }

        public double GroundElevation { get { return mGroundElevation; } }
        public double MeanRoofHeight {  get { return mMeanRoofHeight; } }
        public double WindSpeed { get { return mWindSpeed; } }
        public double GustFactor { get { return mGustFactor; } }

        /// <summary>
        /// Checks run in order and only the first failure is reported; for example
        /// Default.WithWindSpeed(0) yields the wind speed message. Null means valid.
        /// </summary>
        public string IsValid()
        {
            if (MeanRoofHeight < GroundElevation)
            {
                return "Roof height must be greater than the ground elevation.";
            }
            if (WindSpeed <= 0)
            {
                return "Wind speed must be greater than zero.";
            }
            if (GustFactor <= 0)
            {
                return "Gust factor must be greater than zero.";
            }
            return null;
        }

        /// <summary>
        /// The four values sit between matching version markers, in the same order the reading
        /// constructor reads them.
        /// </summary>
        public void Write(BinaryWriter stream)
        {
            stream.Write(20170110);
            stream.Write(GroundElevation);
            stream.Write(MeanRoofHeight);
            stream.Write(WindSpeed);
            stream.Write(GustFactor);
            stream.Write(20170110);
        }
        /// <summary>
        /// Fields are read in the order Write stores them, and the leading and trailing markers are
        /// passed to ReadFile for checking.
        /// </summary>
        public WindCriteria(BinaryReader stream )
        {
            int version = ReadFile.CheckVersion(stream, "WindCriteria", 20170110);
            mGroundElevation = stream.ReadDouble();
            mMeanRoofHeight = stream.ReadDouble();
            mWindSpeed = stream.ReadDouble();
            mGustFactor = stream.ReadDouble();
            ReadFile.DoubleCheckVersion(stream, version);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as WindCriteria);
        }
        /// <summary>
        /// Compares each value through DoubleUtility.Equals, so small floating-point differences
        /// still count as equal.
        /// </summary>
        private bool Equals(WindCriteria other)
        {
            return other != null &&
                    DoubleUtility.Equals(GroundElevation, other.GroundElevation) &&
                    DoubleUtility.Equals(MeanRoofHeight, other.MeanRoofHeight) &&
                    DoubleUtility.Equals(WindSpeed, other.WindSpeed) &&
                    DoubleUtility.Equals(GustFactor, other.GustFactor);
        }
        /// <summary>
        /// A constant hash keeps equal instances hashing alike, which a value-based hash could not
        /// guarantee under tolerance comparison.
        /// </summary>
        public override int GetHashCode()
        {
            //lol no I don't support having wind criteria that uses hash-keyed things.
            return 0;
        }
        /// <summary>
        /// Reference identity, which also covers two nulls, is checked first; a single null is
        /// unequal; otherwise the value comparison decides.
        /// </summary>
        public static bool operator ==(WindCriteria a, WindCriteria b)
        {
            if (ReferenceEquals(a, b))
                return true;

            if (((object)a == null) || ((object)b == null))
                return false;

            return a.Equals(b);
        }
        public static bool operator !=(WindCriteria a, WindCriteria b)
        {
            return !(a == b);
        }
    }
}
