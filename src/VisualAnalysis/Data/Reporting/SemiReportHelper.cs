/*
 * Shared helpers for the semi-rigid end tables: HasPowerModel tests whether a member end has a
 * connection of a given type on RY or RZ, GetConnections returns those matching connections, and
 * reportSR writes one connection's values into a row. The tables call the first to filter members,
 * the second per end, then reportSR for RY and then RZ with one shared index.
 */
using IXRARIX.FEA.Model;
using IXRARIX.VisualAnalysis.Data.Structure;
using System;
using Member = IXRARIX.VisualAnalysis.Data.Structure.Member;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
   static class SemiReportHelper
   {
      /// <summary>
      /// Works for any SemiRigid type passed, not only PowerModel; a null connection on an axis
      /// counts as no match.
      /// </summary>
      public static bool HasPowerModel(Member m, int end, SemiRigid type)
      {
         var r1 = m.SemiRigidEnds.Get(end, IXRARIX.Core.Engineering.GlobalDOF.RY);
         var r2 = m.SemiRigidEnds.Get(end, IXRARIX.Core.Engineering.GlobalDOF.RZ);

         if (r1 != null && r1.Type == type) return true;
         if (r2 != null && r2.Type == type) return true;
         return false;
      }
      
      public static void GetConnections(Member m, int end, SemiRigid type, out SemiRigidConnection ry, out SemiRigidConnection rz)
      {
         // Both outputs start null, so an axis whose connection is missing or of another type
         // comes back null.
         ry = rz = null;
         var r1 = m.SemiRigidEnds.Get(end, IXRARIX.Core.Engineering.GlobalDOF.RY);
         var r2 = m.SemiRigidEnds.Get(end, IXRARIX.Core.Engineering.GlobalDOF.RZ);

         if (r1 != null && r1.Type == type) ry = r1;
         if (r2 != null && r2.Type == type) rz = r2;
      }

      /// <summary>
      /// Writes one cell for Constant and three for Bilinear or PowerModel, using NaN when sry is
      /// null so the cell count stays the same; i advances by ref so the next call continues at the
      /// next column, and a type not in the switch writes nothing.
      /// </summary>
      public static void reportSR(IXRARIX.Data.Report.TableRow r, SemiRigid type, SemiRigidConnection sry, ref int i)
      {
         switch (type)
         {
            case SemiRigid.Constant:
               if (sry != null)
                  r.AddCell(i++, sry.ConstantStiffness);
               else
                  r.AddCell(i++, double.NaN);
               break;
            case SemiRigid.Bilinear:
               if (sry != null)
               {
                  r.AddCell(i++, sry.BilinearStiffness1);
                  r.AddCell(i++, sry.BilinearStiffness2);
                  r.AddCell(i++, sry.BilinearMomentBreak);
               }
               else
               {
                  r.AddCell(i++, double.NaN);
                  r.AddCell(i++, double.NaN);
                  r.AddCell(i++, double.NaN);
               }
               break;
            case SemiRigid.PowerModel:
               if (sry != null)
               {
                  r.AddCell(i++, sry.PowerModelInitialStiffness);
                  r.AddCell(i++, sry.PowerModelMu);
                  r.AddCell(i++, sry.PowerModelN);
               }
               else
               {
                  r.AddCell(i++, double.NaN);
                  r.AddCell(i++, double.NaN);
                  r.AddCell(i++, double.NaN);
               }
               break;
         }
      }
   }
}
