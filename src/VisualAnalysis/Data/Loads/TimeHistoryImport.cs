/*
 * Reads a text file of time-history samples into a Result that holds either an error message, or a
 * forcing type plus points sorted by time. Read drops empty lines and lines starting with #, picks
 * the type from keywords, and parses numeric rows into Point values. Any exception is returned as
 * an error Result instead of being thrown.
 */
using System.Collections.Generic;
using VisualAnalysis = IXRARIX.VisualAnalysis.Data;
using System.Linq;
using IXRARIX.Core.Utility;
using System.Collections.Immutable;
using System.IO;

namespace IXRARIX.VisualAnalysis.Data.Loads
{
	public class TimeHistoryImport
	{
		public static Result Read(string fullFilePath)
		{
			try
			{
				var lines = File.ReadAllLines(fullFilePath)
					.Where(l => !string.IsNullOrEmpty(l) && !l.StartsWith("#")) // remove comment lines & empty lines
					.ToList();
				double g = 1;
				var type = TimeHistoryCase.ForcingFunctionType.AppliedForces;
				// Keywords are matched case-insensitively anywhere in any kept line, in the order
				// force, disp, accel, so a file that mentions both force and accel is read as
				// applied forces.
				if (lines.FirstOrDefault(l => l.ToLower().Contains("force")) == null)
				{
					type = TimeHistoryCase.ForcingFunctionType.SupportDisplacements;
					if (lines.FirstOrDefault(l => l.ToLower().Contains("disp")) == null)
					{
						// Only accelerations are scaled: a value of 0.5 becomes 193.2, while
						// forces and displacements keep their file values.
						g = 386.4;
						type = TimeHistoryCase.ForcingFunctionType.SupportAccelerations;
						if (lines.FirstOrDefault(l => l.ToLower().Contains("accel")) == null)
						{
							return new Result($"Could not find [Accerlation], [Force], or [Displacement] data type.");
						}
					}
				}
				var points = new List<Point>();
				var splitChars = new char[] { ',', '\t' };
				foreach (var line in lines)
				{
					var parts = line.Split(splitChars, System.StringSplitOptions.RemoveEmptyEntries);
					// Lines with fewer than two fields, such as a one-word header, are skipped,
					// but a line with two or more non-numeric fields makes double.Parse throw and
					// ends the read with an error.
					if (parts.Length >= 2)
					{
						var t = double.Parse(parts[0]);
						var x = double.Parse(parts[1]) * g;
						// Missing Y and Z columns default to zero, and time is never scaled.
						var y = parts.Length > 2 ? double.Parse(parts[2]) * g : 0;
						var z = parts.Length > 3 ? double.Parse(parts[3]) * g : 0;
						points.Add(new Point(t, x, y, z));
					}
				}
				if (points.Count < 2) return new Result($"Data must include at least 2 time steps.");
				return new Result(type, points.OrderBy(f => f.Time));
			}
			catch (System.Exception e)
			{
				return new Result($"Failed to read data in {fullFilePath}\n({e.Message})");
			}
		}

		public class Point
		{
			public Point(double t, double x, double y, double z)
			{
				Time = t;
				X = x;
				Y = y;
				Z = z;
			}
			public double Time { get; }
			public double X { get; }
			public double Y { get; }
			public double Z { get; }
		}

		public class Result
		{
			public Result(string error)
			{
				Debugging.AssertString(error, "error sent to Import");
				Error = error;
				Type = TimeHistoryCase.ForcingFunctionType.AppliedForces;
				Function = ImmutableArray<Point>.Empty;
			}
			public Result(TimeHistoryCase.ForcingFunctionType type, IEnumerable<Point> data)
			{
				Debugging.AssertObject(data, "data sent to Import");
				Type = type;
				Function = data.ToImmutableArray();
				Debugging.AssertCondition(Function.Count > 1, "not enough data sent to Import");
			}

			public string Error { get; }
			public TimeHistoryCase.ForcingFunctionType Type { get; }
			public IReadOnlyList<Point> Function { get; }
			/// <summary>
			/// Uses only the first two sorted points, so times 0, 0.01 and 0.02 give 0.01; this
			/// needs at least two points, and error results have none.
			/// </summary>
			public double TimeStep => Function[1].Time - Function[0].Time;
			public int TimeSteps => Function.Count;
		}
	}
}
