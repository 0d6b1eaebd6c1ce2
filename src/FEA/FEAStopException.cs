/*
 * Carries a failure out of an FEA run: the message, a task error code, an optional data item and a
 * growing list of detail lines. Callers construct it, append details with AddErrorDetail (plain or
 * formatted) and can attach or replace the item later. Readers get the code, a readable name for
 * it, the details and the item.
 */
using System;
using System.Collections.Generic;

namespace IXRARIX.FEA
{
    public class FEAStopException : Exception
    {
        ETTaskError mTaskError;
        List<string> mErrorReport;
        FEAData     mFEAItem;

        public FEAStopException(string message, ETTaskError taskError, FEAData data = null)
            : base(message)
        {
            mTaskError = taskError;
            // The detail list starts empty on every construction, so ErrorDetails never returns
            // null.
            mErrorReport = new List<string>();
            mFEAItem = data;
        }

        public void AddErrorDetail(string msg)
        {
            mErrorReport.Add(msg);
        }

        public void AddErrorDetail(string format, params object[] args)
        {
            // Formats with string.Format before storing, so a bad format string throws a
            // FormatException here. For example, ("node {0}", 12) stores "node 12".
            AddErrorDetail(string.Format(format, args));
        }

        public void AddFEAItem(FEAData item)
        {
            // Replaces any item given to the constructor, and passing null clears it.
            mFEAItem = item;
        }

        public IEnumerable<string> ErrorDetails 
        {
            // Hands out the live list, so details added later are also seen by a caller that got
            // the list earlier.
            get { return mErrorReport; }
        }

        public FEAData ErrorItem
        {
            get { return mFEAItem; }
        }

        public ETTaskError TaskError 
        { 
            get { return mTaskError; } 
        }

        public string TaskErrorName 
        { 
            get
            {
                // Maps each code to fixed text. Any value not listed, including integers cast to
                // the enum, falls to "Unknown task error".
                switch (mTaskError)
                {
                    case ETTaskError.ERROR:
                        return "General task error";
                    case ETTaskError.BAD_MODEL:
                        return "Error in the model";
                    case ETTaskError.CONVERGENCE_FAILED: 
                        return "Did not converge";
                    case ETTaskError.EIGENVALUES_FAILED:
                        return "Unable to find eigenvalues";
                    case ETTaskError.MODALSUPERPOSITION_FAILED:
                        return "Modal superposition failed";
                    case ETTaskError.NONPOSITIVE_DEFINITE_STIFFNESS:
                        return "Stiffness matrix is not positive definite";
                    case ETTaskError.NOT_ENOUGH_MEMORY_FOR_DECOMPOSITION:
                        return "Not enough memory for decomposition";
                    case ETTaskError.INTERVAL_HALVING_WAS_REQUIRED:
                        return "Interval halving was required";
                    case ETTaskError.EQUATION_SETUP_FAILED:
                        return "Equation setup failed";
                    case ETTaskError.RIGIDDIAPHRAGM_FAILED:
                        return "Rigid diaphragm failed";
                    case ETTaskError.SUPERPOSITION_FAILURE:
                        return "Superposition results failed";
                    case ETTaskError.Cancel:
                        return "Cancelled";
                    default:
                        return "Unknown task error";
                }
                    
            }
        }
    }
}
