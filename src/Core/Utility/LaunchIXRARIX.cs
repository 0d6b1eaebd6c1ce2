/*
 * Starts one of a fixed set of programs with an argument and returns a task for its outcome. The
 * executable is found through the file association for that program's extension.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq.Expressions;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using IXRARIX.Core.Extensions;

namespace IXRARIX.Core.Utility
{
    public class LaunchIXRARIX
    {
        public enum Program
        {
            VisualAnalysis,
            ShapeBuilder,
            VisualFoundation,
            ConcreteBending,
            ConcreteSection,
            VAConnect,
            VisualPlate,
            VisualShearWall,
            QuickRWall,
            QuickMasonry,
            QuickFooting,
            QuickConcreteWall
        }

        /// <summary>
        /// The task finishes with either the process exit code or a failure message, and each is
        /// converted to Return&lt;int&gt;. It finishes at once with a message if the program is not
        /// installed or the start throws. Otherwise it finishes only when the process exits.
        /// </summary>
        public static Task<Return<int>> Launch(Program program, string argument)
        {
            var tcs = new TaskCompletionSource<Return<int>>();
            try
            {
                if (!IsInstalled(program))
                {
                    tcs.SetResult(EnumHelpers.GetNiceName(program) + " is not installed.");
                    return tcs.Task;
                }

                var p = new Process
                {
                    StartInfo =
                    {
                        FileName = ExePath(program),
                        Arguments = argument
                    },
                    EnableRaisingEvents = true
                };

                // Raised because EnableRaisingEvents is set. The process is disposed here, after
                // its exit code has been read.
                p.Exited += (x, y) =>
                {
                    tcs.SetResult(p.ExitCode);
                    p.Dispose();
                };

                p.Start();
            }
            catch (Exception ex)
            {
                tcs.SetResult("Failed to launch " + program.GetNiceName() + ". " + ex.Message);
            }

            return tcs.Task;
        }

        /// <summary>
        /// The program counts as installed only if an associated executable path exists and points
        /// to a file on disk.
        /// </summary>
        private static bool IsInstalled(Program program)
        {
            return ExePath(program).Map(path => path != null && File.Exists(path));
        }

        private static string ExePath(Program program)
        {
            return FileAssociation.GetExecFileAssociatedToExtension(Extension(program));
        }

        /// <summary>
        /// Maps each program to the file extension used for its association lookup. Any enum value
        /// without a case here throws.
        /// </summary>
        private static string Extension(Program program)
        {
            switch (program)
            {
                case Program.VisualAnalysis:
                    return ".vap";
                case Program.ShapeBuilder:
                    return ".sbf";
                case Program.VisualFoundation:
                    return ".vfp";
                case Program.ConcreteBending:
                    return ".cbp";
                case Program.ConcreteSection:
                    return ".csp";
                case Program.VAConnect:
                    return ".vxp";
                case Program.VisualPlate:
                    return ".vpp";
                case Program.VisualShearWall:
                    return ".vswp";
                case Program.QuickRWall:
                    return ".rwd";
                case Program.QuickMasonry:
                    return ".qms";
                case Program.QuickFooting:
                    return ".ftg";
                case Program.QuickConcreteWall:
                    return ".cwd";
                default:
                    throw new IXRARIXException("Add a new program?");
            }
        }
    }
}
