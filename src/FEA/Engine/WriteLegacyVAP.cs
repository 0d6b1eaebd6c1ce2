/*
 * Serializes a structural project into a temporary XML file, hands that file to an external
 * LegacySupport.exe, and reports how the run ended. Write walks the model in a fixed order:
 * criteria, then nodes, members, cables, plates, areas and springs, then the static load cases.
 * Each section is written straight to an XmlWriter, and each entity is nested with its material,
 * shape and support flags. After the writer is closed, Write creates a second XML file holding
 * only an empty Document root and starts the executable with both paths. RunLegacyProcess polls
 * the executable until it exits, times out or is cancelled, and reads an Error element from the
 * second file when the exit code is nonzero. A single CancelTaskProgress object carries both the
 * progress text and the cancel request through both methods. A return of null means success or
 * cancellation; any other return is an error message.
 */
using System;
using System.IO;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Model;
using IXRARIX.FEA.Load;
using IXRARIX.Core.Engineering;
using System.Diagnostics;
using IXRARIX.Core.Geometry;
using System.Xml;
using IXRARIX.Core.Interfaces;
using System.Xml.Linq;
using System.Text;
using System.Collections.Generic;

namespace IXRARIX.FEA.Engine
{
	/* Class to write out legacy .VAP files */
	public class WriteLegacyVAP
	{
		/// <summary>
		/// Warning text listing the kinds of project data that a legacy save drops or converts.
		/// Lines are separated with embedded \n characters.
		/// </summary>
		public const string LEGACY_WARNING = "Saving this project to a legacy file format could result in loss\nof data, including:\n" +
			" 1. Custom service cases and load combinations are lost.\n" +
			" 2. Area loads are converted to the generated plate or member loads\n" +
			" 3. Auto-meshed plates are converted to manual plate elements\n" +
			" 4. Area span-direction will get lost\n" +
			" 5. Area hole and corridor definitions will get lost\n" +
			" 6. Self weight factors for members and plate elements could be lost.";

		/*** Interface Methods ***/
		
		public static string Write(string fileName, StructuralProject project, double xWindow, double yWindow, CancelTaskProgress progress, string command)
		{
			// Cancellation from any step ends in the first catch and returns null, the same value
			// that signals success. Every other exception is logged and returned as text prefixed
			// with ERR.
			try
			{
				// Path of the exported model XML. It is later passed to the legacy executable as
				// its input file.
				string tempFile = DataFolders.GetTempFile(".xml");

                // The assembly is used only to stamp its full name as an XML comment at the head
                // of the export.
                System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                // These settings apply only to the export file; the return file gets its own
                // settings further down.
                XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				settings.CloseOutput = true;
				// ASCII output, with indentation, for the exported model document.
				settings.Encoding = System.Text.Encoding.ASCII;
				// Entitize writes newline characters inside text content as character references,
				// so multi-line values keep their line breaks when read back.
				settings.NewLineHandling = NewLineHandling.Entitize;
				settings.NewLineOnAttributes = true;
				
                // Criteria and model are taken from the project once. Every section below reads
                // from these two references.
                AnalysisCriteria myCriteria = project.Criteria;
                StructuralModel myModel = project.theModel;

				// Cycle is switched on because the number of items is never counted, so progress
				// shows activity rather than a percentage.
				progress.CanCancel = true;
				progress.Cycle = true;
				
				// Each call checks for cancellation before showing its message. A cancel request
				// therefore takes effect only at the next section boundary, by throwing
				// OperationCanceledException out to the catch near the end of Write.
				Action<string> updateProgress = (msg) => { if (progress.IsCancelRequested) { throw new OperationCanceledException(); } progress.ProgressMessage = msg; };

                updateProgress("Writing Criteria");
                XmlWriter tempFileWriter = XmlWriter.Create(tempFile, settings);
                tempFileWriter.WriteStartDocument();
                // The assembly name goes in as a comment, so readers that skip comments are not
                // affected.
                tempFileWriter.WriteComment(assembly.FullName);

				// Root element for everything that follows. WriteEndDocument near the end closes
				// it along with any elements still open.
				tempFileWriter.WriteStartElement("Document");
                
                /* Write DBCommand */
                tempFileWriter.WriteElementString("Command", command);
                // The target file name travels inside the XML. The command line passed to the
                // executable carries only the two temporary paths.
                tempFileWriter.WriteElementString("VAFileName", fileName);

                /* Write Criteria */
                tempFileWriter.WriteStartElement("Criteria");
                // Every number in this file is formatted with plain ToString(), which uses the
                // current culture. Under a culture with a comma decimal separator, 0.5 is written
                // as 0,5.
                tempFileWriter.WriteElementString("NodeTolerance", myCriteria.NodeTolerance.ToString() );
                tempFileWriter.WriteElementString("AnalysisType", myCriteria.AnalysisType.ToString() );
                tempFileWriter.WriteElementString("DisplacementTolerance", myCriteria.DisplacementTolerance.ToString() );
                tempFileWriter.WriteElementString("ForceTolerance", myCriteria.ForceTolerance.ToString() );
                tempFileWriter.WriteElementString("PerformanceType", myCriteria.PerformanceType.ToString() );
                tempFileWriter.WriteElementString("VerticalDirection", myCriteria.VerticalDirection.ToString() );
                // StructureType is read from the model rather than from the criteria, but it is
                // still placed inside the Criteria element.
                tempFileWriter.WriteElementString("StructureType", myModel.StructureType.ToString());
                tempFileWriter.WriteEndElement();


                /* Write Nodes */

                if (myModel.Nodes.Count > 0)
                {
                    // Each model section is written only when its collection is non-empty. An
                    // empty collection produces no section element and no progress message.
                    updateProgress("Writing Nodes");
                    tempFileWriter.WriteStartElement("Nodes");
                    foreach (Node myNode in myModel.Nodes)
                    {
                        tempFileWriter.WriteStartElement("Node");
						
						// Members, cables, plates, springs and nodal loads refer to nodes by this
						// ProductID, so it serves as the node's key within the file.
						tempFileWriter.WriteElementString( "Name", myNode.ProductID );

						tempFileWriter.WriteElementString( "X", myNode.X.ToString() );
                        tempFileWriter.WriteElementString( "Y", myNode.Y.ToString() );
                        tempFileWriter.WriteElementString( "Z", myNode.Z.ToString() );

                        // Translational and rotational mass are written as two separate scalars
                        // per node.
                        tempFileWriter.WriteElementString( "TMass", myNode.TranslationalMass.ToString() );
                        tempFileWriter.WriteElementString( "RMass", myNode.RotationalMass.ToString() );
						
						tempFileWriter.WriteElementString( "IsScissor", myNode.IsScissor.ToString() );

						// One True/False flag per global degree of freedom, written in the order
						// DX, DY, DZ, RX, RY, RZ.
						tempFileWriter.WriteElementString( "FixDX", myNode.IsFixed(GlobalDOF.DX).ToString() );
                        tempFileWriter.WriteElementString( "FixDY", myNode.IsFixed(GlobalDOF.DY).ToString() );
                        tempFileWriter.WriteElementString( "FixDZ", myNode.IsFixed(GlobalDOF.DZ).ToString() );
                        tempFileWriter.WriteElementString( "FixRX", myNode.IsFixed(GlobalDOF.RX).ToString() );
                        tempFileWriter.WriteElementString( "FixRY", myNode.IsFixed(GlobalDOF.RY).ToString() );
                        tempFileWriter.WriteElementString( "FixRZ", myNode.IsFixed(GlobalDOF.RZ).ToString() );
                        
                        tempFileWriter.WriteEndElement();
                    }
                    tempFileWriter.WriteEndElement();
                }

				

                /* Write Element Definitions */

                if (myModel.Members.Count > 0)
                {
                    // Members are written one element each, with end nodes, orientation, releases,
                    // semi-rigid data, material and section.
                    updateProgress("Writing Members");
                    tempFileWriter.WriteStartElement("Members");
                    foreach (Member myMember in myModel.Members)
                    {
                        tempFileWriter.WriteStartElement("Member");

                        tempFileWriter.WriteElementString( "Name",  myMember.ProductID );

						// End nodes are written by ProductID, matching the Name written in the
						// Nodes section.
						tempFileWriter.WriteElementString( "Node1", myMember.Node1.ProductID );
                        tempFileWriter.WriteElementString( "Node2", myMember.Node2.ProductID );

                        // Rotation angle and the local Y/Z offsets are written unconditionally for
                        // every member.
                        tempFileWriter.WriteElementString( "RotationAngle", myMember.RotationAngle.ToString() );
						tempFileWriter.WriteElementString( "OffsetY", myMember.LocalOffsetY.ToString() );
                        tempFileWriter.WriteElementString( "OffsetZ", myMember.LocalOffsetZ.ToString() );

                        // Release flags are written only when the member has end releases;
                        // otherwise all twelve elements are absent. Index 0 of IsReleased feeds
                        // the tags ending in 1, and index 1 feeds the tags ending in 2.
                        if (myMember.HasEndReleases)
                        {
                            tempFileWriter.WriteElementString( "Dx1", myMember.IsReleased(0,GlobalDOF.DX).ToString() );
                            tempFileWriter.WriteElementString( "Dy1", myMember.IsReleased(0,GlobalDOF.DY).ToString() );
                            tempFileWriter.WriteElementString( "Dz1", myMember.IsReleased(0,GlobalDOF.DZ).ToString() );
                            tempFileWriter.WriteElementString( "Rx1", myMember.IsReleased(0,GlobalDOF.RX).ToString() );
                            tempFileWriter.WriteElementString( "Ry1", myMember.IsReleased(0,GlobalDOF.RY).ToString() );
                            tempFileWriter.WriteElementString( "Rz1", myMember.IsReleased(0,GlobalDOF.RZ).ToString() );

                            tempFileWriter.WriteElementString( "Dx2", myMember.IsReleased(1,GlobalDOF.DX).ToString() );
                            tempFileWriter.WriteElementString( "Dy2", myMember.IsReleased(1,GlobalDOF.DY).ToString() );
                            tempFileWriter.WriteElementString( "Dz2", myMember.IsReleased(1,GlobalDOF.DZ).ToString() );
                            tempFileWriter.WriteElementString( "Rx2", myMember.IsReleased(1,GlobalDOF.RX).ToString() );
                            tempFileWriter.WriteElementString( "Ry2", myMember.IsReleased(1,GlobalDOF.RY).ToString() );
                            tempFileWriter.WriteElementString( "Rz2", myMember.IsReleased(1,GlobalDOF.RZ).ToString() );
                        }
                        
                        // For end j, six child elements are written in DOF order, named by adding
                        // j+1 to the tag. For example, j = 1 produces SemiDX2 through SemiRZ2.
                        // Each one carries every model parameter (bilinear, constant and power)
                        // whatever its Type.
                        if ( myMember.HasNonlinearSemiRigidEnds )
                        {
                            for(int j = 0; j < 2; j++)
                            {
                                tempFileWriter.WriteStartElement( "SemiDX" + (j+1).ToString() );

                                tempFileWriter.WriteElementString( "Type", myMember.SemiRigidConnection(j,GlobalDOF.DX).Type.ToString() );
								tempFileWriter.WriteElementString( "BilinearMomentBreak", myMember.SemiRigidConnection(j,GlobalDOF.DX).BilinearMomentBreak.ToString() );
								tempFileWriter.WriteElementString( "BilinearStiffness1", myMember.SemiRigidConnection(j,GlobalDOF.DX).BilinearStiffness1.ToString() );
								tempFileWriter.WriteElementString( "BilinearStiffness2", myMember.SemiRigidConnection(j,GlobalDOF.DX).BilinearStiffness2.ToString() );
								tempFileWriter.WriteElementString( "ConstantStiffness", myMember.SemiRigidConnection(j,GlobalDOF.DX).ConstantStiffness.ToString() );
								tempFileWriter.WriteElementString( "PowerInitialStiffness", myMember.SemiRigidConnection(j,GlobalDOF.DX).PowerModelInitialStiffness.ToString() );
								tempFileWriter.WriteElementString( "PowerMu", myMember.SemiRigidConnection(j,GlobalDOF.DX).PowerModelMu.ToString() );
								tempFileWriter.WriteElementString( "PowerN", myMember.SemiRigidConnection(j,GlobalDOF.DX).PowerModelN.ToString() );

                                tempFileWriter.WriteEndElement();

                                tempFileWriter.WriteStartElement( "SemiDY" + (j+1).ToString() );

                                tempFileWriter.WriteElementString( "Type", myMember.SemiRigidConnection(j,GlobalDOF.DY).Type.ToString() );
								tempFileWriter.WriteElementString( "BilinearMomentBreak", myMember.SemiRigidConnection(j,GlobalDOF.DY).BilinearMomentBreak.ToString() );
								tempFileWriter.WriteElementString( "BilinearStiffness1", myMember.SemiRigidConnection(j,GlobalDOF.DY).BilinearStiffness1.ToString() );
								tempFileWriter.WriteElementString( "BilinearStiffness2", myMember.SemiRigidConnection(j,GlobalDOF.DY).BilinearStiffness2.ToString() );
								tempFileWriter.WriteElementString( "ConstantStiffness", myMember.SemiRigidConnection(j,GlobalDOF.DY).ConstantStiffness.ToString() );
								tempFileWriter.WriteElementString( "PowerInitialStiffness", myMember.SemiRigidConnection(j,GlobalDOF.DY).PowerModelInitialStiffness.ToString() );
								tempFileWriter.WriteElementString( "PowerMu", myMember.SemiRigidConnection(j,GlobalDOF.DY).PowerModelMu.ToString() );
								tempFileWriter.WriteElementString( "PowerN", myMember.SemiRigidConnection(j,GlobalDOF.DY).PowerModelN.ToString() );

                                tempFileWriter.WriteEndElement();

                                tempFileWriter.WriteStartElement( "SemiDZ" + (j+1).ToString() );

                                tempFileWriter.WriteElementString( "Type", myMember.SemiRigidConnection(j,GlobalDOF.DZ).Type.ToString() );
								tempFileWriter.WriteElementString( "BilinearMomentBreak", myMember.SemiRigidConnection(j,GlobalDOF.DZ).BilinearMomentBreak.ToString() );
								tempFileWriter.WriteElementString( "BilinearStiffness1", myMember.SemiRigidConnection(j,GlobalDOF.DZ).BilinearStiffness1.ToString() );
								tempFileWriter.WriteElementString( "BilinearStiffness2", myMember.SemiRigidConnection(j,GlobalDOF.DZ).BilinearStiffness2.ToString() );
								tempFileWriter.WriteElementString( "ConstantStiffness", myMember.SemiRigidConnection(j,GlobalDOF.DZ).ConstantStiffness.ToString() );
								tempFileWriter.WriteElementString( "PowerInitialStiffness", myMember.SemiRigidConnection(j,GlobalDOF.DZ).PowerModelInitialStiffness.ToString() );
								tempFileWriter.WriteElementString( "PowerMu", myMember.SemiRigidConnection(j,GlobalDOF.DZ).PowerModelMu.ToString() );
								tempFileWriter.WriteElementString( "PowerN", myMember.SemiRigidConnection(j,GlobalDOF.DZ).PowerModelN.ToString() );

                                tempFileWriter.WriteEndElement();

                                tempFileWriter.WriteStartElement( "SemiRX" + (j+1).ToString() );

                                tempFileWriter.WriteElementString( "Type", myMember.SemiRigidConnection(j,GlobalDOF.RX).Type.ToString() );
								tempFileWriter.WriteElementString( "BilinearMomentBreak", myMember.SemiRigidConnection(j,GlobalDOF.RX).BilinearMomentBreak.ToString() );
								tempFileWriter.WriteElementString( "BilinearStiffness1", myMember.SemiRigidConnection(j,GlobalDOF.RX).BilinearStiffness1.ToString() );
								tempFileWriter.WriteElementString( "BilinearStiffness2", myMember.SemiRigidConnection(j,GlobalDOF.RX).BilinearStiffness2.ToString() );
								tempFileWriter.WriteElementString( "ConstantStiffness", myMember.SemiRigidConnection(j,GlobalDOF.RX).ConstantStiffness.ToString() );
								tempFileWriter.WriteElementString( "PowerInitialStiffness", myMember.SemiRigidConnection(j,GlobalDOF.RX).PowerModelInitialStiffness.ToString() );
								tempFileWriter.WriteElementString( "PowerMu", myMember.SemiRigidConnection(j,GlobalDOF.RX).PowerModelMu.ToString() );
								tempFileWriter.WriteElementString( "PowerN", myMember.SemiRigidConnection(j,GlobalDOF.RX).PowerModelN.ToString() );

                                tempFileWriter.WriteEndElement();

                                tempFileWriter.WriteStartElement( "SemiRY" + (j+1).ToString() );

                                tempFileWriter.WriteElementString( "Type", myMember.SemiRigidConnection(j,GlobalDOF.RY).Type.ToString() );
								tempFileWriter.WriteElementString( "BilinearMomentBreak", myMember.SemiRigidConnection(j,GlobalDOF.RY).BilinearMomentBreak.ToString() );
								tempFileWriter.WriteElementString( "BilinearStiffness1", myMember.SemiRigidConnection(j,GlobalDOF.RY).BilinearStiffness1.ToString() );
								tempFileWriter.WriteElementString( "BilinearStiffness2", myMember.SemiRigidConnection(j,GlobalDOF.RY).BilinearStiffness2.ToString() );
								tempFileWriter.WriteElementString( "ConstantStiffness", myMember.SemiRigidConnection(j,GlobalDOF.RY).ConstantStiffness.ToString() );
								tempFileWriter.WriteElementString( "PowerInitialStiffness", myMember.SemiRigidConnection(j,GlobalDOF.RY).PowerModelInitialStiffness.ToString() );
								tempFileWriter.WriteElementString( "PowerMu", myMember.SemiRigidConnection(j,GlobalDOF.RY).PowerModelMu.ToString() );
								tempFileWriter.WriteElementString( "PowerN", myMember.SemiRigidConnection(j,GlobalDOF.RY).PowerModelN.ToString() );

                                tempFileWriter.WriteEndElement();

                                tempFileWriter.WriteStartElement( "SemiRZ" + (j+1).ToString() );

                                tempFileWriter.WriteElementString( "Type", myMember.SemiRigidConnection(j,GlobalDOF.RZ).Type.ToString() );
								tempFileWriter.WriteElementString( "BilinearMomentBreak", myMember.SemiRigidConnection(j,GlobalDOF.RZ).BilinearMomentBreak.ToString() );
								tempFileWriter.WriteElementString( "BilinearStiffness1", myMember.SemiRigidConnection(j,GlobalDOF.RZ).BilinearStiffness1.ToString() );
								tempFileWriter.WriteElementString( "BilinearStiffness2", myMember.SemiRigidConnection(j,GlobalDOF.RZ).BilinearStiffness2.ToString() );
								tempFileWriter.WriteElementString( "ConstantStiffness", myMember.SemiRigidConnection(j,GlobalDOF.RZ).ConstantStiffness.ToString() );
								tempFileWriter.WriteElementString( "PowerInitialStiffness", myMember.SemiRigidConnection(j,GlobalDOF.RZ).PowerModelInitialStiffness.ToString() );
								tempFileWriter.WriteElementString( "PowerMu", myMember.SemiRigidConnection(j,GlobalDOF.RZ).PowerModelMu.ToString() );
								tempFileWriter.WriteElementString( "PowerN", myMember.SemiRigidConnection(j,GlobalDOF.RZ).PowerModelN.ToString() );

                                tempFileWriter.WriteEndElement();
                            }
                        }
						
						// Material properties are repeated inline for each member instead of being
						// referenced by name alone. Cables, plates and areas do the same.
						tempFileWriter.WriteStartElement( "Material" );
						tempFileWriter.WriteElementString( "Name", myMember.Material.ProductID );
                        tempFileWriter.WriteElementString( "E", myMember.Material.E.ToString() );
                        tempFileWriter.WriteElementString( "Gamma", myMember.Material.Gamma.ToString() );
                        tempFileWriter.WriteElementString( "Nu", myMember.Material.Nu.ToString() );
                        tempFileWriter.WriteElementString( "Alpha", myMember.Material.ThermalCoefficient.ToString() );
                        tempFileWriter.WriteEndElement();
						
						// OneWayAction is written for every member, before the section data.
						tempFileWriter.WriteElementString("OneWayAction", myMember.OneWayAction.ToString());

						// An untapered member gets a single section element. It is DBShape with a
						// DatabaseName when the shape has a non-empty DBName, and Shape otherwise.
						// Both carry the same eleven properties.
						if (!myMember.IsTapered)
						{
							if (myMember.Shape.DBName != null && myMember.Shape.DBName.Length > 0)
							{
								tempFileWriter.WriteStartElement("DBShape");

								tempFileWriter.WriteElementString("DatabaseName", myMember.Shape.DBName);
								
								// Shape properties are renamed on output: A becomes Ax, Vay
								// becomes Ay, Vaz becomes Az, and J becomes Ix. Iy and Iz keep
								// their names.
								tempFileWriter.WriteElementString("Ax", myMember.Shape.A.ToString());
                                tempFileWriter.WriteElementString("Ay", myMember.Shape.Vay.ToString());
                                tempFileWriter.WriteElementString("Az", myMember.Shape.Vaz.ToString());
                                tempFileWriter.WriteElementString("Ix", myMember.Shape.J.ToString());
                                tempFileWriter.WriteElementString("Iy", myMember.Shape.Iy.ToString());
                                tempFileWriter.WriteElementString("Iz", myMember.Shape.Iz.ToString());
								// A null Cw is written as the literal text 0.0 rather than an
								// empty element.
								tempFileWriter.WriteElementString("Cw", myMember.Shape.Cw == null ? "0.0" : myMember.Shape.Cw.ToString());
								tempFileWriter.WriteElementString("SyTop", myMember.Shape.SYTop.ToString());
                                tempFileWriter.WriteElementString("SyBot", myMember.Shape.SYBot.ToString());
                                tempFileWriter.WriteElementString("SzTop", myMember.Shape.SZTop.ToString());
                                tempFileWriter.WriteElementString("SzBot", myMember.Shape.SZBot.ToString());
								
								tempFileWriter.WriteEndElement();
							}
							else
							{
								tempFileWriter.WriteStartElement("Shape");
								
								tempFileWriter.WriteElementString("Ax", myMember.Shape.A.ToString());
                                tempFileWriter.WriteElementString("Ay", myMember.Shape.Vay.ToString());
                                tempFileWriter.WriteElementString("Az", myMember.Shape.Vaz.ToString());
                                tempFileWriter.WriteElementString("Ix", myMember.Shape.J.ToString());
                                tempFileWriter.WriteElementString("Iy", myMember.Shape.Iy.ToString());
                                tempFileWriter.WriteElementString("Iz", myMember.Shape.Iz.ToString());
								tempFileWriter.WriteElementString("Cw", myMember.Shape.Cw == null ? "0.0" : myMember.Shape.Cw.ToString());
								tempFileWriter.WriteElementString("SyTop", myMember.Shape.SYTop.ToString());
                                tempFileWriter.WriteElementString("SyBot", myMember.Shape.SYBot.ToString());
                                tempFileWriter.WriteElementString("SzTop", myMember.Shape.SZTop.ToString());
                                tempFileWriter.WriteElementString("SzBot", myMember.Shape.SZBot.ToString());

								tempFileWriter.WriteEndElement();
							}
						}
						else
						{
							// A tapered member is written as two sections. Shape1 comes from
							// TaperShape(0) and Shape2 from TaperShape(3); no other TaperShape
							// index is exported.
							tempFileWriter.WriteStartElement("Shape1");
							
							tempFileWriter.WriteElementString("Ax", myMember.TaperShape(0).A.ToString());
                            tempFileWriter.WriteElementString("Ay", myMember.TaperShape(0).Vay.ToString());
                            tempFileWriter.WriteElementString("Az", myMember.TaperShape(0).Vaz.ToString());
                            tempFileWriter.WriteElementString("Ix", myMember.TaperShape(0).J.ToString());
                            tempFileWriter.WriteElementString("Iy", myMember.TaperShape(0).Iy.ToString());
                            tempFileWriter.WriteElementString("Iz", myMember.TaperShape(0).Iz.ToString());
							tempFileWriter.WriteElementString("Cw", myMember.TaperShape(0).Cw == null ? "0.0" : myMember.TaperShape(0).Cw.ToString());
							tempFileWriter.WriteElementString("SyTop", myMember.TaperShape(0).SYTop.ToString());
                            tempFileWriter.WriteElementString("SyBot", myMember.TaperShape(0).SYBot.ToString());
                            tempFileWriter.WriteElementString("SzTop", myMember.TaperShape(0).SZTop.ToString());
                            tempFileWriter.WriteElementString("SzBot", myMember.TaperShape(0).SZBot.ToString());

							tempFileWriter.WriteEndElement();

							tempFileWriter.WriteStartElement("Shape2");
							
							tempFileWriter.WriteElementString("Ax", myMember.TaperShape(3).A.ToString());
                            tempFileWriter.WriteElementString("Ay", myMember.TaperShape(3).Vay.ToString());
                            tempFileWriter.WriteElementString("Az", myMember.TaperShape(3).Vaz.ToString());
                            tempFileWriter.WriteElementString("Ix", myMember.TaperShape(3).J.ToString());
                            tempFileWriter.WriteElementString("Iy", myMember.TaperShape(3).Iy.ToString());
                            tempFileWriter.WriteElementString("Iz", myMember.TaperShape(3).Iz.ToString());
							tempFileWriter.WriteElementString("Cw", myMember.TaperShape(3).Cw == null ? "0.0" : myMember.TaperShape(3).Cw.ToString());
							tempFileWriter.WriteElementString("SyTop", myMember.TaperShape(3).SYTop.ToString());
                            tempFileWriter.WriteElementString("SyBot", myMember.TaperShape(3).SYBot.ToString());
                            tempFileWriter.WriteElementString("SzTop", myMember.TaperShape(3).SZTop.ToString());
                            tempFileWriter.WriteElementString("SzBot", myMember.TaperShape(3).SZBot.ToString());

							tempFileWriter.WriteEndElement();
						}

						// Drag-strut and rigid-link flags close each member element, after the
						// section data.
						tempFileWriter.WriteElementString("IsDragStrut", myMember.IsADragStrut.ToString());
						tempFileWriter.WriteElementString("IsRigidLink", myMember.IsARigidLink.ToString());

                        tempFileWriter.WriteEndElement();
                    }
                    tempFileWriter.WriteEndElement();
                }

                if (myModel.Cables.Count > 0)
                {
                    // A cable carries its end nodes, its material, a single Area value and its
                    // CatenaryLength.
                    updateProgress("Writing Cables");
                    tempFileWriter.WriteStartElement("Cables");
                    foreach (Cable myCable in myModel.Cables)
                    {
                        tempFileWriter.WriteStartElement("Cable");

                        tempFileWriter.WriteElementString( "Name", myCable.ProductID );

                        tempFileWriter.WriteElementString( "Node1", myCable.Node1.ProductID );
                        tempFileWriter.WriteElementString( "Node2", myCable.Node2.ProductID );

						tempFileWriter.WriteStartElement("Material");
						tempFileWriter.WriteElementString("Name", myCable.Material.ProductID);
                        tempFileWriter.WriteElementString("E", myCable.Material.E.ToString());
                        tempFileWriter.WriteElementString("Gamma", myCable.Material.Gamma.ToString());
                        tempFileWriter.WriteElementString("Nu", myCable.Material.Nu.ToString());
                        tempFileWriter.WriteElementString("Alpha", myCable.Material.ThermalCoefficient.ToString());
                        tempFileWriter.WriteEndElement();

                        tempFileWriter.WriteElementString( "Area", myCable.Area.ToString() );
						
						tempFileWriter.WriteElementString( "CatenaryLength", myCable.CatenaryLength.ToString() );
						
                        tempFileWriter.WriteEndElement();
                    }
                    tempFileWriter.WriteEndElement();
                }

                if (myModel.Plates.Count > 0)
                {
                    // A plate lists three or four node IDs, then thickness, material, optional
                    // area ownership and per-side supports.
                    updateProgress("Writing Plates");
                    tempFileWriter.WriteStartElement("Plates");
                    foreach (Plate myPlate in myModel.Plates)
                    {
                        tempFileWriter.WriteStartElement("Plate");

						tempFileWriter.WriteElementString("Name", myPlate.ProductID);

						tempFileWriter.WriteElementString("Node1", myPlate.Node(0).ProductID);
                        tempFileWriter.WriteElementString("Node2", myPlate.Node(1).ProductID);
                        tempFileWriter.WriteElementString("Node3", myPlate.Node(2).ProductID);
                        // Node4 is omitted for triangular plates. A reader can tell triangles from
                        // quads by whether this element is present.
                        if (!myPlate.IsATriangle)
                            tempFileWriter.WriteElementString("Node4", myPlate.Node(3).ProductID);

						tempFileWriter.WriteElementString("Thickness", myPlate.Thickness.ToString());

						tempFileWriter.WriteStartElement("Material");
						tempFileWriter.WriteElementString("Name", myPlate.Material.ProductID);
                        tempFileWriter.WriteElementString("E", myPlate.Material.E.ToString());
                        tempFileWriter.WriteElementString("Gamma", myPlate.Material.Gamma.ToString());
                        tempFileWriter.WriteElementString("Nu", myPlate.Material.Nu.ToString());
                        tempFileWriter.WriteElementString("Alpha", myPlate.Material.ThermalCoefficient.ToString());
                        tempFileWriter.WriteEndElement();

						// AreaOwner is written by the owning area's Name, not a ProductID, and
						// only for plates that belong to an area.
						if(myPlate.IsAreaOwned)
							tempFileWriter.WriteElementString("AreaOwner", myPlate.AreaOwner.Name);

						tempFileWriter.WriteElementString("MemberaneOnly", myPlate.IsMembraneOnly.ToString());

						if (myPlate.HaveAreaSides)
						{
							// Null entries in AreaSides are skipped, but the array index stays in
							// the tag name. With sides at indices 0 and 2 only, the tags are
							// AreaSide0 and AreaSide2.
							for (int s = 0; s < myPlate.AreaSides.Length; s++)
							{
								AreaSide side = myPlate.AreaSides[s];

								if (side != null)
								{
									tempFileWriter.WriteStartElement("AreaSide" + s.ToString());

									tempFileWriter.WriteElementString("Name", side.ID.ToString());

									// Support is tested bit by bit: 1 is DX, 2 is DY, 4 is DZ, 8
									// is RX, 16 is RY and 32 is RZ. A Support value of 5 (1 + 4)
									// writes True for FixDX and FixDZ and False for the other
									// four.
									tempFileWriter.WriteElementString("FixDX", (((int)side.Support & 1) > 0).ToString());
									tempFileWriter.WriteElementString("FixDY", (((int)side.Support & 2) > 0).ToString());
									tempFileWriter.WriteElementString("FixDZ", (((int)side.Support & 4) > 0).ToString());
									tempFileWriter.WriteElementString("FixRX", (((int)side.Support & 8) > 0).ToString());
									tempFileWriter.WriteElementString("FixRY", (((int)side.Support & 16) > 0).ToString());
									tempFileWriter.WriteElementString("FixRZ", (((int)side.Support & 32) > 0).ToString());

									// OverrideNode records the side's OverridesNodeSupport flag
									// next to its six fixity flags.
									tempFileWriter.WriteElementString("OverrideNode", side.OverridesNodeSupport.ToString());
									
									tempFileWriter.WriteEndElement();
								}
							}
						}
						
						tempFileWriter.WriteEndElement();
                    }
                    tempFileWriter.WriteEndElement();
                }

                if (myModel.ModelAreas.Count > 0)
                {
                    // Each area carries material, thickness, boundary side supports with
                    // coordinates, and interior lines.
                    updateProgress("Writing Areas");
                    tempFileWriter.WriteStartElement("Areas");
                    foreach (ModelArea modArea in myModel.ModelAreas)
                    {
                        tempFileWriter.WriteStartElement("Area");

                        tempFileWriter.WriteElementString("Name", modArea.Name);

						tempFileWriter.WriteStartElement("Material");
						tempFileWriter.WriteElementString("Name", modArea.Material.ProductID);
                        tempFileWriter.WriteElementString("E", modArea.Material.E.ToString());
                        tempFileWriter.WriteElementString("Gamma", modArea.Material.Gamma.ToString());
                        tempFileWriter.WriteElementString("Nu", modArea.Material.Nu.ToString());
                        tempFileWriter.WriteElementString("Alpha", modArea.Material.ThermalCoefficient.ToString());
                        tempFileWriter.WriteEndElement();

                        tempFileWriter.WriteElementString("Thickness", modArea.Thickness.ToString());
                        // MeshPlates is written as the constant True for every area, regardless of
                        // the area's own settings.
                        tempFileWriter.WriteElementString("MeshPlates", "True");

						// Stored area sides are matched against the boundary. A stored side is
						// kept only when both of its endpoints pass IsOnSegment for a boundary
						// line. The kept copy takes that boundary line's geometry, with the stored
						// side's Support and ID. Stored sides that lie on no boundary line are
						// dropped. Output follows boundary order, and a stored side that matches
						// two lines appears twice.
						List<AreaSide> validSides = new List<AreaSide>();

						foreach(ILine3D l in modArea.Area.Boundary.Sides)
						{
							for (int s = 0; s < modArea.AreaSides(); s++)
							{
								AreaSide side = modArea.AreaSide(s);

								if (l.IsOnSegment(side.StartPoint, true) && l.IsOnSegment(side.EndPoint, true))
								{
									// The cast requires each boundary side to be a Line3D. Any
									// other ILine3D implementation throws InvalidCastException
									// here, and that ends up in the general catch of Write.
									AreaSide newSide = new AreaSide((Line3D)l, side.Support, side.ID);
									validSides.Add(newSide);
								}
							}
						}

						// Unlike plate sides, area sides all share the plain tag AreaSide. They
						// also add endpoint coordinates, which makes them order-independent.
						for (int s = 0; s < validSides.Count; s++)
						{
							tempFileWriter.WriteStartElement("AreaSide");

							AreaSide side = validSides[s];

							tempFileWriter.WriteElementString("Name", side.ID.ToString());

							// Uses the same Support bit layout as the plate sides: 1, 2, 4, 8, 16
							// and 32 for DX through RZ.
							tempFileWriter.WriteElementString("FixDX", (((int)side.Support & 1) > 0).ToString());
							tempFileWriter.WriteElementString("FixDY", (((int)side.Support & 2) > 0).ToString());
							tempFileWriter.WriteElementString("FixDZ", (((int)side.Support & 4) > 0).ToString());
							tempFileWriter.WriteElementString("FixRX", (((int)side.Support & 8) > 0).ToString());
							tempFileWriter.WriteElementString("FixRY", (((int)side.Support & 16) > 0).ToString());
							tempFileWriter.WriteElementString("FixRZ", (((int)side.Support & 32) > 0).ToString());

							tempFileWriter.WriteElementString("OverrideNode", side.OverridesNodeSupport.ToString());

							// These endpoints are those of the matched boundary line, not those of
							// the originally stored side.
							tempFileWriter.WriteElementString("X1", side.StartPoint.X.ToString());
							tempFileWriter.WriteElementString("Y1", side.StartPoint.Y.ToString());
							tempFileWriter.WriteElementString("Z1", side.StartPoint.Z.ToString());

							tempFileWriter.WriteElementString("X2", side.EndPoint.X.ToString());
							tempFileWriter.WriteElementString("Y2", side.EndPoint.Y.ToString());
							tempFileWriter.WriteElementString("Z2", side.EndPoint.Z.ToString());

							tempFileWriter.WriteEndElement();
						}

						// Interior lines are written as bare start and end coordinates, with no
						// support data.
						for (int il = 0; il < modArea.InteriorLineCount(); il++)
						{
							tempFileWriter.WriteStartElement("InteriorLine");

							Line3D interiorLine = modArea.InteriorLine(il);

							tempFileWriter.WriteElementString("X1", interiorLine.StartPoint.X.ToString());
							tempFileWriter.WriteElementString("Y1", interiorLine.StartPoint.Y.ToString());
							tempFileWriter.WriteElementString("Z1", interiorLine.StartPoint.Z.ToString());

							tempFileWriter.WriteElementString("X2", interiorLine.EndPoint.X.ToString());
							tempFileWriter.WriteElementString("Y2", interiorLine.EndPoint.Y.ToString());
							tempFileWriter.WriteElementString("Z2", interiorLine.EndPoint.Z.ToString());

							tempFileWriter.WriteEndElement();
						}

                        tempFileWriter.WriteEndElement();
                    }
                    tempFileWriter.WriteEndElement();
                }
				
				if (myModel.Springs.Count > 0)
				{
					// A spring is written with its node, its direction vector components, type,
					// one-way flag, infinite-stiffness flag and stiffness.
					updateProgress("Writing Springs");
					tempFileWriter.WriteStartElement("Springs");
					foreach (Spring mySpring in myModel.Springs)
					{
						tempFileWriter.WriteStartElement("Spring");

						tempFileWriter.WriteElementString("Name", mySpring.ProductID);
						tempFileWriter.WriteElementString("Node", mySpring.Node.ProductID);

						// The direction's X, Y and Z components are written as DX, DY and DZ. In
						// this section those tags are vector components, not fixity flags.
						tempFileWriter.WriteElementString("DX", mySpring.Direction.X.ToString());
						tempFileWriter.WriteElementString("DY", mySpring.Direction.Y.ToString());
						tempFileWriter.WriteElementString("DZ", mySpring.Direction.Z.ToString());
						tempFileWriter.WriteElementString("Type", mySpring.Type.ToString());
						tempFileWriter.WriteElementString("OneWayAction", mySpring.OneWayAction.ToString());
						tempFileWriter.WriteElementString("IsInfinite", mySpring.InfinitelyStiff.ToString());
						tempFileWriter.WriteElementString("Stiffness", mySpring.Stiffness.ToString());

						tempFileWriter.WriteEndElement();
					}
					tempFileWriter.WriteEndElement();
				}




				/* Write Loads */
				updateProgress("Writing Loads");
				// Load cases come from the model's own project reference rather than the project
				// parameter. Each case becomes a StaticLoadCase element directly under Document,
				// with no wrapper. With no cases, nothing is written, but the Writing Loads
				// message is still shown.
				foreach (StaticLoadCase c in myModel.theProject.StaticLoadCases)
				{
					tempFileWriter.WriteStartElement("StaticLoadCase");

                    string caseName = c.ProductID;
                    // Each » in the case name is replaced with three periods, so a name like A»B
                    // is written as A...B.
                    caseName = caseName.Replace("»", "...");

					tempFileWriter.WriteElementString("Name", caseName);
					tempFileWriter.WriteElementString("GravityX", c.GravityFactor(Cartesian.X).ToString());
					tempFileWriter.WriteElementString("GravityY", c.GravityFactor(Cartesian.Y).ToString());
					tempFileWriter.WriteElementString("GravityZ", c.GravityFactor(Cartesian.Z).ToString());
					tempFileWriter.WriteElementString("IncludesSelfWeight", c.IncludesSelfWeight.ToString());
					// TreatAsOtherSource is always written as False.
					tempFileWriter.WriteElementString("TreatAsOtherSource", false.ToString());

					foreach (NodalLoad l in c.NodalLoads)
					{
						tempFileWriter.WriteStartElement("NodalLoad");

						// The loaded node is written by ProductID, followed by direction,
						// magnitude and the settlement flag.
						tempFileWriter.WriteElementString("Node", l.Node.ProductID);
						tempFileWriter.WriteElementString("Direction", l.Direction.ToString());
						tempFileWriter.WriteElementString("Magnitude", l.Magnitude.ToString());
						tempFileWriter.WriteElementString("IsSettlement", l.IsSettlement.ToString());

						tempFileWriter.WriteEndElement();
					}

					

					foreach (PlateLoad l in c.PlateLoads)
					{
						tempFileWriter.WriteStartElement("PlateLoad");

						tempFileWriter.WriteElementString("Plate", l.Plate.ProductID);
						tempFileWriter.WriteElementString("LoadType", l.LoadType.ToString());

						// Magnitude0 is always written. Non-uniform loads add Magnitude1 and
						// Magnitude2, and quads also add Magnitude3. A non-uniform load on a
						// triangle therefore writes Magnitude0 to Magnitude2.
						tempFileWriter.WriteElementString("Magnitude0", l.Magnitude(0).ToString());

						if (l.LoadType != PlateLoadType.Uniform)
						{
							tempFileWriter.WriteElementString("Magnitude1", l.Magnitude(1).ToString());
							tempFileWriter.WriteElementString("Magnitude2", l.Magnitude(2).ToString());

							if (!l.Plate.IsATriangle)
								tempFileWriter.WriteElementString("Magnitude3", l.Magnitude(3).ToString());
						}

						tempFileWriter.WriteEndElement();
					}
					

					foreach (MemberLoad l in c.MemberLoads)
					{
						tempFileWriter.WriteStartElement("MemberLoad");

						// The loaded member is written by ProductID, followed by type, direction,
						// global/projected flags and both end magnitudes.
						tempFileWriter.WriteElementString("Member", l.Member.ProductID);
						tempFileWriter.WriteElementString("LoadType", l.LoadType.ToString());
						tempFileWriter.WriteElementString("Direction", l.Direction.ToString());
						tempFileWriter.WriteElementString("IsGlobal", l.IsGlobal.ToString());
						tempFileWriter.WriteElementString("IsProjected", l.IsProjected.ToString());
						tempFileWriter.WriteElementString("StartMagnitude", l.StartMagnitude.ToString());
						tempFileWriter.WriteElementString("EndMagnitude", l.EndMagnitude.ToString());

						// Offsets are written only for partial-length loads. IsFullLength is
						// written afterwards in every case, so the reader always has the flag.
						if (!l.FullLength)
						{
							tempFileWriter.WriteElementString("StartOffset", l.StartOffset.ToString());
							tempFileWriter.WriteElementString("EndOffset", l.EndOffset.ToString());
						}

						tempFileWriter.WriteElementString("IsFullLength", l.FullLength.ToString());

						tempFileWriter.WriteEndElement();
					}

					// Closes the StaticLoadCase element for this case.
					tempFileWriter.WriteEndElement();
				}
				
				// WriteEndDocument closes the Document root. Close then flushes and releases the
				// file, which must happen before the external process opens it.
				tempFileWriter.WriteEndDocument();
				tempFileWriter.Close();





				// Runs through updateProgress like the other messages, so a cancel requested
				// during writing is caught here, before any process starts.
				updateProgress("Exporting with LegacySupport");

				// If ExecutingDirectory() returns null, the null-conditional yields null. The
				// concatenation then produces the relative path \Legacy\LegacySupport.exe.
				string exePath = DataFolders.ExecutingDirectory()?.ToString() + @"\Legacy\LegacySupport.exe";

				// If the file is missing, starting the process below throws, and that exception is
				// returned as text by the general catch.
				Debugging.AssertCondition(File.Exists(exePath), "couldn't find the legacy executable file");

				ProcessStartInfo startInfo = new ProcessStartInfo(exePath);

				// Window coordinates are used only when both are positive. A zero or negative
				// value in either one disables them.
				bool addLocation = xWindow > 0 && yWindow > 0;
				
				// A console window is shown only when a location is passed.
				startInfo.CreateNoWindow = !addLocation;
				// CreateNoWindow only takes effect when the shell is not used to start the
				// process.
				startInfo.UseShellExecute = false;

				// Second temporary file, through which the executable can report back. Its path is
				// passed as the last token of the arguments.
				string returnPath = DataFolders.GetTempFile(".xml");

				// The return file is filled with an empty Document root before launch, so it
				// already exists as well-formed XML even if the executable writes nothing to it.
				XElement root = new XElement("Document");

				XDocument doc = new XDocument(root);

				XmlWriterSettings returnSettings = new XmlWriterSettings();
				returnSettings.Encoding = new ASCIIEncoding();
				returnSettings.Indent = true;

				using (XmlWriter writer = XmlWriter.Create(returnPath, returnSettings))
				{
					doc.Save(writer);
				}

				if (addLocation)
				{
					// The whole argument string is wrapped in a single pair of quotes, so the
					// executable receives it as one argument. The window coordinates are truncated
					// to int. With xWindow 100.7 and yWindow 50, the text starts with VALocation
					// 100 50, followed by the two temporary paths.
					startInfo.Arguments = "\"VALocation " + ((int)xWindow) + " " + ((int)yWindow) + " " + tempFile + " " + returnPath + "\"";
				}
				else
				{
					// Without a location, the single quoted argument holds just the export path
					// and the return path, separated by a space.
					startInfo.Arguments = "\"" + tempFile + " " + returnPath + "\"";
				}

				// The result of the external run becomes the result of Write.
				return RunLegacyProcess(startInfo, progress, returnPath);
			}
			catch (OperationCanceledException)
			{
				// Cancellation is reported to the caller the same way as success, as null.
				return null;
			}
			catch (Exception e)
			{
				// The same prefixed text is both logged and returned, so the caller sees exactly
				// what was logged.
				const string ERR = "Failed to run legacy support. Details: ";

				Log.Error(ERR + e.Message);

				return ERR + e.Message;
			}
		}

		/// <summary>
		/// Starts the process and waits in fixed polling steps. It returns null when the exit code
		/// is zero or when the user cancels, a timeout message when the process is still running
		/// after the last step, and an error message for a nonzero exit code.
		/// </summary>
		static string RunLegacyProcess(ProcessStartInfo startInfo, CancelTaskProgress progress, string returnFile)
		{
			Process runProcess = new Process();

			runProcess.StartInfo = startInfo;

			runProcess.Start();

			// 300 seconds in 2-second steps gives 150 waits, so the longest wait is about five
			// minutes.
			const int SEC_TIMEOUT = 300; //total timeout allowed in seconds
			const int POLL_INTERVAL = 2; //seconds

			for (int i = 0; i < SEC_TIMEOUT / POLL_INTERVAL; i++)
			{
				// The bool returned by WaitForExit is ignored; HasExited is checked right after
				// instead.
				runProcess.WaitForExit(POLL_INTERVAL * 1000);

				if (runProcess.HasExited)
					break;

				// A cancel request is noticed only between waits, so it can take up to two
				// seconds. The process is then killed and null is returned.
				if (progress.IsCancelRequested)
				{
					SafeKill(runProcess);
					return null;
				}
			}

			bool isFoundError = false;
			string errorMessage = "";
			// Reaching here with the process still alive means all 150 waits elapsed.
			if (!runProcess.HasExited)
			{
				return "Call to legacy support timed out";
			}
			else
			{
				// Only the exit code decides failure. A zero exit returns null without ever
				// reading the return file.
				if (runProcess.ExitCode != 0)
				{
					if (File.Exists(returnFile))
					{
						// DTDs are parsed, but with no resolver no external resource is loaded.
						XmlReaderSettings settings = new XmlReaderSettings();
						settings.DtdProcessing = DtdProcessing.Parse;
						settings.XmlResolver = null;
						XmlReader reader = XmlReader.Create(returnFile, settings);

						// Once an element named Error has been seen, the flag stays set, and every
						// later text node overwrites errorMessage, so the last one wins. For a
						// file containing Error with the text Bad node, errorMessage becomes Bad
						// node.
						while (reader.Read())
						{
							switch (reader.NodeType)
							{
								case XmlNodeType.Element:
									if (reader.Name == "Error")
									{
										isFoundError = true;
									}
									break;
								case XmlNodeType.Text:
									if (isFoundError)
									{
										errorMessage = reader.Value;
									}
									break;
							}
						}

						reader.Close();
					}

					// This base text is returned for any nonzero exit code. The Error text is
					// appended only when one was found.
					string message = "An error occurred parsing the xml in legacy support.  ";

					if (errorMessage.Length > 0)
						message += errorMessage;

					return message;
				}
			}

			// Normal exit with code zero.
			return null;
		}

		/// <summary>
		/// Kill can throw if the process has already exited or cannot be stopped. Any such
		/// exception is discarded, so a cancel always ends in the null return of RunLegacyProcess.
		/// </summary>
		static void SafeKill(Process p)
		{
			try 
			{ 
				p.Kill();
			}
			catch { ;}
		}
	}
}
