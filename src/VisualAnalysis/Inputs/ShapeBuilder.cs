/*
 * Launches an external shape-building program and loads the shape it writes into the shape
 * database. IsInstalled finds the executable registered for the shape file extension and checks
 * its version, and it also sets a static needs-update flag that RunShapebuilder reads right after
 * calling it. If the program is missing or too old, the user is either told to update it or sent
 * to its download page. Otherwise the program runs against a temporary file, and the method waits
 * for it to exit and then reads that file back. A null return means no error to report; any other
 * string is the message to show.
 */
using IXRARIX.Data.Shapes.Database;
using IXRARIX.Data.Shapes.Database.Builders;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

using CoreLicensing = IXRARIX.Core.Licensing;
using CoreUtility = IXRARIX.Core.Utility;

namespace IXRARIX.VisualAnalysis.Inputs
{
    public class ShapeBuilder
    {
        public static bool IsInstalled()
        {
            // The executable is stored in a static field, so the most recent call decides the path
            // RunShapebuilder uses.
            ShapeBuilder.mSBExecutable = CoreUtility.FileAssociation.GetExecFileAssociatedToExtension(ShapeBuilder.mExtension);
            // Accepts the path only if something is registered, its lowercased path contains the
            // expected executable name, and the file exists.
            if (ShapeBuilder.mSBExecutable != null &&
                        ShapeBuilder.mSBExecutable.ToLower().Contains(ShapeBuilder.mExeName) &&
                            File.Exists(ShapeBuilder.mSBExecutable))
            {
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(ShapeBuilder.mSBExecutable);
                int majorVersion = fvi.FileMajorPart;
                int buildNumber = fvi.ProductBuildPart;

                // An update is needed only when the major version equals the required one and the
                // build is older; for example, major 9 build 5 needs an update, while major 10
                // build 2 does not.
                ShapeBuilder.mNeedsUpdate = (majorVersion == ShapeBuilder.mMajorVersionRequired && buildNumber < ShapeBuilder.mBuildRequired);

                // So major 9 build 6 or later passes, major 10 passes at any build, and major 8
                // fails without the update flag being set.
                if (majorVersion >= ShapeBuilder.mMajorVersionRequired && ! ShapeBuilder.mNeedsUpdate)
                    return true;

                return false;
            }

            return false;
        }


        public static string RunShapebuilder(out DB_Base shape)
        {
            shape = null;

            // IsInstalled must run first because it sets both the executable path and the update
            // flag checked below.
            if (!IsInstalled())
            {
                if (ShapeBuilder.mNeedsUpdate)
                {
                    MessageBox.Show("Please update ShapeBuilder, so you can access it from within VisualAnalysis.", CoreLicensing.Product.Information.Name, MessageBoxButton.OK, MessageBoxImage.Error);
                    return null;
                }


                // Not installed, or the major version is too low: the download page is opened
                // through Explorer and nothing is returned for the caller to show.
                Process p = new Process();
                ProcessStartInfo pStart = new ProcessStartInfo();
                pStart.FileName = "Explorer.exe";
                pStart.Arguments = ShapeBuilder.mWebSite;
                p.StartInfo = pStart;
                p.Start();
                return null;
            }

            string tmpFile = CoreUtility.DataFolders.GetTempFile(ShapeBuilder.mExtension);

            try
            {
                Process p = new Process();
                ProcessStartInfo pStart = new ProcessStartInfo();
                pStart.FileName = ShapeBuilder.mSBExecutable;
                // The program gets a fixed switch plus the quoted temporary file path, and it is
                // expected to write its shape there.
                pStart.Arguments = "\"-VA\" " + CoreUtility.StringHelpers.Quote(tmpFile);

                p.StartInfo = pStart;
                p.Start();    // start the process
                // Blocks until the user closes the program; a non-zero exit code is reported and
                // the file is not read.
                p.WaitForExit();
                int rc = p.ExitCode;
                if(rc != 0)
                    return string.Format("ShapeBuilder exited with an error code of {0}. Please contact IXRARIX technical support for assistance.", rc);

                if (File.Exists(tmpFile) )
                {
                    using (FileStream fs = new FileStream(tmpFile, FileMode.Open))
                    {
                        // Files of ten bytes or less are not read; they fall through and are
                        // deleted.
                        if (fs != null && fs.Length > 10)
                        {
                            using (BinaryReader br = new BinaryReader(fs))
                            {
                                if (br != null)
                                {
                                    // The file starts with five length-prefixed strings in a fixed
                                    // order; the shape's own data comes after them.
                                    string database = br.ReadString();
                                    string class_type = br.ReadString();
                                    string name = br.ReadString();
                                    string label = br.ReadString();
                                    string type = br.ReadString();

                                    if (database != null && class_type != null && name != null && label != null && type != null)
                                    {
                                        // The stored type text is matched against the full names
                                        // of non-abstract types derived from DB_Base.
                                        Type shapeType = CoreUtility.ReflectionUtility<DB_Base>.DerivedTypes().Where(t => !t.IsAbstract).FirstOrDefault(t => t.ToString() == type);

                                        if (shapeType != null)
                                        {
                                            // A default shape of that type supplies a builder that
                                            // reads the remaining shape data from the same reader.
                                            DB_Base baseshape = DBShapeFactory.GetDefault(shapeType);

                                            if (baseshape != null)
                                            {
                                                DB_Base shape_copy = baseshape;

                                                DB_BaseBuilder builder = shape_copy.ToBuilder();

                                                builder.Read(br);

                                                br.Close();

                                                shape = builder.ToShape() as DB_Base;

                                                // The new shape goes into the shared shape database,
                                                // so it is available beyond this call as well as
                                                // through the out parameter.
                                                ShapeDatabase.DB.AddShape(shape);

                                                MessageBox.Show($"'{label}' has been stored in the '{database}' database.\nThis shape is now available for all your projects.", CoreLicensing.Product.Information.Name, MessageBoxButton.OK, MessageBoxImage.Information);

                                                return null;
                                            }
                                        }
                                    }

                                    br.Close();
                                }
                            }
                        }

                        // Reached when any header field, the type or the default shape could not
                        // be resolved; the temporary file is then deleted and the read-failure
                        // message below is returned.
                        if (fs != null)
                            fs.Close();

                        File.Delete(tmpFile);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, whether from starting the process or reading the file, is logged
                // and returned as the error text, and shape stays null.
                string errMsg = "ShapeBuilder Error: " + ex.Message;
                CoreUtility.Log.Error(errMsg);
                return errMsg;
            }

            return "Unable to read the shape.";
        }


        static string mExtension = ".sbf";
        static string mExeName = "shapebuilder";
        static string mSBExecutable;
        static int mMajorVersionRequired = 9;
        static int mBuildRequired = 6;
        static bool mNeedsUpdate = false;
        static string mWebSite = "https://www.shapetool-download.example/sb";
    }
}
