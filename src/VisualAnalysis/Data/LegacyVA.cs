/*
 * Imports old project files by handing the work to an external helper executable and reading back
 * its XML output. ImportProject writes a small command document to a temporary file,
 * LaunchLegacyVA pre-creates a second temporary file for the reply, starts the helper with both
 * paths and waits for it, and OpenProjectData loads the reply's root element. Each step reports
 * failure as a message string and success as null. The class also exposes readers that pass old
 * material and section XML on to other classes, and a guarded enum parser.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Xml.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data.Shapes;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data
{
    public static class LegacyVA
    {
        public static string ImportProject(string legacyFilePath, string command, out XElement xmlData)
        {
            // A missing file is reported without launching anything; xmlData is null on every
            // failure path.
            if (!File.Exists(legacyFilePath))
            {
                xmlData = null;
                return string.Format("Unable to open the file: {0}", legacyFilePath);
            }

            XElement legacyData = new XElement("BatchLegacySupport");
            legacyData.Add(new XElement("Command", command));
            legacyData.Add(new XElement("VAPFileName", legacyFilePath));

            string xmlPath = NextXmlPath();
            SaveXML(legacyData, xmlPath);

            xmlData = null;
            string xmlOutPath;
            // The reply is loaded only when the helper started and exited with code zero;
            // otherwise its error message is returned and xmlData stays null.
            string error = LaunchLegacyVA(xmlPath, out xmlOutPath);
            if (error == null)
            {
                error = OpenProjectData(xmlOutPath, out xmlData);
            }
            return error;
        }

        public static IXRARIX.Data.Materials.Material ReadMaterial(System.Xml.Linq.XElement xMaterial, out string warningMessage)
        {
            return LegacyVAMaterials.Read(xMaterial, out warningMessage);
        }

        public static ISection ReadSection(System.Xml.Linq.XElement xProperty, out string warningMessage)
        {
            var section = LegacyVAShapes.Read(xProperty);

            // The section reader returns both the shape and any warning text, which is passed out
            // separately.
            warningMessage = section.Warning;
            return section.Shape;
        }

        #region Private Members

        static void SaveXML(XElement root, string path)
        {
            XDocument doc = new XDocument(root);
            System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
            // Both the command file and the placeholder reply file are written with ASCII encoding
            // and indentation.
            settings.Encoding = new ASCIIEncoding();
            settings.Indent = true;
            using (var writer = System.Xml.XmlWriter.Create(path, settings))
            {
                doc.Save(writer);
            }
        }

        static string NextXmlPath()
        {
            // Used for both the command file and the reply file.
            return IXRARIX.Core.Utility.DataFolders.GetTempFile(".xml");
        }

        static string LaunchLegacyVA(string cmdPath, out string returnPath)
        {
            string errorMessage = null;
            // The reply file is created up front with an empty root element, so it exists even if
            // the helper writes nothing to it.
            returnPath = NextXmlPath();
            // Create empty file
            LegacyVA.SaveXML(new System.Xml.Linq.XElement("BatchLegacySupport"), returnPath);

            try
            {
                string path = GetExePath();        
                Debugging.AssertCondition(File.Exists(path), "couldn't find the legacy executable file");
                System.Diagnostics.ProcessStartInfo processInfo = new System.Diagnostics.ProcessStartInfo(path);
                processInfo.CreateNoWindow = true;
                processInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
                processInfo.UseShellExecute = false;

                // The helper is given a screen point at the centre of the main window, or 100,100
                // when there is none; for a window at Left 200 with Width 800, x is 200 + 800/2 =
                // 600.
                double x = 100;
                double y = 100;
                if(Application.Current.MainWindow != null) {
                    x = Application.Current.MainWindow.Left + Application.Current.MainWindow.Width/2;
                    y = Application.Current.MainWindow.Top + Application.Current.MainWindow.Height/2;
                }

                // The whole argument list is wrapped in one pair of quotes, so the helper receives
                // a single argument holding the keyword, x, y, the command path and the reply path
                // separated by spaces.
                processInfo.Arguments = "\"VALocation " + ((int)x) + " " + ((int)y) + " " + cmdPath + " " + returnPath + "\"";

                System.Diagnostics.Process converterProcess = System.Diagnostics.Process.Start(processInfo);
                // Waits up to 300000 milliseconds, five minutes, for the helper; exit code -100
                // gets a fixed message about the missing legacy database, and any other non-zero
                // code takes the error text the helper left in the reply file.
                if (converterProcess == null)
                {
                    errorMessage = "Unable to start legacy data operations";
                }
                else if (!converterProcess.WaitForExit(300000))
                {
                    errorMessage = "Call to legacy data operations timed out";
                }
                else if (converterProcess.ExitCode != 0)
                {
                    if (converterProcess.ExitCode == -100)
                        errorMessage = "Legacy database is missing. Please install VisualAnalysis 12.0. See Help, Upgrade Guide, Legacy Projects.";
                    else
                        errorMessage = ReadErrorFromXml(returnPath);
                }

                converterProcess.Close();
            }
            catch (Exception ex)
            {
                // Exceptions from locating or starting the helper become an error message rather
                // than propagating.
                errorMessage = "Call to legacy data operations failed (details: " + ex.Message + ").";
            }          

            return errorMessage;
        }

        static string GetExePath()
        {
            string dir = IXRARIX.Core.Utility.DataFolders.ExecutingDirectory().FullName;
            return dir + "\\Legacy\\LegacySupport.exe";
        }

        static string ReadErrorFromXml(string errorPath)
        {
            // Fallback returned when the reply can't be loaded, has no Error element, or the first
            // Error is blank; load and parse failures are swallowed to give the same result.
            string mess = "Call to legacy data operations failed without a specific error message.";
            try
            {
                var xDoc = XDocument.Load(errorPath);
                var xErrors = xDoc.Descendants("Error");
                if (xErrors != null && xErrors.Any())
                {
                    var xError = xErrors.First();
                    if (xError != null && !string.IsNullOrWhiteSpace(xError.Value))
                        mess = xError.Value;
                }
            }
            catch
            {
            }
            return mess;
        }

        static string OpenProjectData(string xmlPath, out XElement xmlData)
        {
            // On success the loaded document's root element is handed back and null is returned; a
            // load or parse failure is logged and becomes a generic message.
            Debugging.AssertString(xmlPath, "returnPath sent to ImportProjectData");

            try
            {
                XDocument doc = XDocument.Load(xmlPath);
                xmlData = doc.Root;
                return null;
            }
            catch (Exception ex)
            {
                IXRARIX.Core.Utility.Log.Error(ex.Message);
                xmlData = null;
                return "Import Legacy Project Failed (bad data returned)";
            }
        }
            #endregion Private Members

        /// <summary>
        /// Reads an integer element and casts it to T through object, so T must be int or an
        /// int-based enum or the unboxing cast throws. Values outside 0..max add a project warning
        /// and are replaced by 1, or by max when max is below 1; for max 3 a stored 7 becomes 1.
        /// </summary>
        public static T ReadSuspectEnum<T>(XElement parent, string tag, int max, IReadReference readProject)
        {
            int val = IXRARIX.Core.Utility.XML.ParseInt(parent, tag);
            if (val < 0 || val > max)
            {
                readProject.SetWarning("Failed to read a valid " + StringHelpers.SplitCamelCase(tag) + ", please review your project.");
                val = System.Math.Min(1, max);      // Choose a harmless value
            }
            return (T)((object)val);
        }

    }
} 
