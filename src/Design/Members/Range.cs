/*
 * Describes one searched dimension as either a single constant value or an inclusive span from
 * Start to End stepped by Increment, and enumerates the values it covers. Instances are immutable:
 * each With method builds a new Range, and Write and the stream constructor handle the same fields
 * in the same order between two version tags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Members
{
    public class Range
    {
        private readonly bool constant;
        private readonly double start;
        private readonly double end;
        private readonly double increment;

        public bool Constant => constant;
        public double Start => start;
        public double End => end;
        public double Increment => increment;

        public Range(double start, double end, double increment)
        {
            constant = false;
            this.start = start;
            this.end = end;
            this.increment = increment;
        }

        /// <summary>
        /// Increment is 1 so IsValid passes, and Values yields just the one value because start
        /// equals end.
        /// </summary>
        public Range(double constant)
        {
            this.constant = true;
            start = constant;
            end = constant;
            increment = 1;
        }

        public IEnumerable<double> Values => MoreLinq.InclusiveRange_Step(Start, End, Increment);

        /// <summary>
        /// Returns null when valid, otherwise the message of the first failing check; values below
        /// the tolerance count as not positive.
        /// </summary>
        public string IsValid()
        {
            if(End < Start)
            {
                return "End range must be greater than or equal to the Start range.";
            }
            if(Start < DoubleUtility.Tolerance)
            {
                return "Start range must be greater than zero.";
            }
            if(End < DoubleUtility.Tolerance)
            {
                return "End range must be greater than zero.";
            }
            if(Increment < DoubleUtility.Tolerance)
            {
                return "Increment must be greater than zero.";
            }
            return null;
        }

        public Range WithConstant(bool constant)
        {
            // Switching off turns Start into a sweep up to twice its value in tenths; for 40 that
            // is 40 to 80 in steps of 4.
            return constant ? new Range(Start) : new Range(Start, 2*Start, Start/10);
        }

        public Range WithStart(double start)
        {
            // The result is never marked constant, even when called on a constant Range.
            return new Range(start, End, Increment);
        }

        public Range WithEnd(double end)
        {
            return new Range(Start, end, Increment);
        }

        public Range WithIncrement(double increment)
        {
            return new Range(Start, End, increment);
        }

        public void Write(BinaryWriter stream)
        {
            stream.Write(20161006);
            stream.Write(Constant);
            stream.Write(Start);
            stream.Write(End);
            stream.Write(Increment);
            stream.Write(20161006);
        }

        public Range(BinaryReader stream)
        {
            int version = ReadFile.CheckVersion(stream, "Range", 20161006);
            constant = stream.ReadBoolean();
            start = stream.ReadDouble();
            end = stream.ReadDouble();
            increment = stream.ReadDouble();
            ReadFile.DoubleCheckVersion(stream, version);
        }
    }
}
