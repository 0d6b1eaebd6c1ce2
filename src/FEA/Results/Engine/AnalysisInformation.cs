/*
 * Holds summary statistics from a finite element analysis: model counts, stiffness matrix size and
 * diagonal extremes, locked degrees of freedom and the lowest frequencies. Values are filled in
 * through setters, and then Freeze makes the object read-only. Every setter calls CheckFreeze
 * first, so any write after freezing throws IXRARIXException, while getters keep working.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using IXRARIX.Core.Utility;

namespace IXRARIX.FEA.Results.Engine
{
  public class AnalysisInformation
  {
    /// <summary>
    /// Set to true only by Freeze, and no member sets it back, so freezing is permanent for the
    /// instance.
    /// </summary>
    private bool mIsFrozen;
    private int mTotalDegreesOfFreedom;
    private int mNumberOfTermsInStiffnessMatrix;
    private int mNumberOfNodesInFEMModel;
    private int mNumberOfMembersInFEModel;
    private int mNumberOfUniqueMembersInFEModel;
    private int mNumberOfPlatesInFEModel;
    private int mNumberOfUniquePlatesInFEModel;
    private int mNumberOfSpringsInFEModel;

    private double mMaximumStiffnessDiagonal;
    private double mMinimumStiffnessDiagonal;

    private int mDOFSThatWereLocked;

    private ImmutableList<double> mLowestFrequencies;

    /// <summary>
    /// Each count and diagonal starts at zero and the frequency list starts empty, so an unfilled
    /// instance reads as an empty analysis rather than holding nulls.
    /// </summary>
    public AnalysisInformation()
    {
      this.mIsFrozen = false;
      this.mTotalDegreesOfFreedom = 0;
      this.mNumberOfTermsInStiffnessMatrix = 0;
      this.mNumberOfNodesInFEMModel = 0;
      this.mNumberOfMembersInFEModel = 0;
      this.mNumberOfUniqueMembersInFEModel = 0;
      this.mNumberOfPlatesInFEModel = 0;
      this.mNumberOfUniquePlatesInFEModel = 0;
      this.mNumberOfSpringsInFEModel = 0;

      this.mMaximumStiffnessDiagonal = 0.0;
      this.mMinimumStiffnessDiagonal = 0.0;

      this.mDOFSThatWereLocked = 0;

      this.mLowestFrequencies = ImmutableList<double>.Empty;
    }

    /// <summary>
    /// Call this only after every value has been set, because later writes fail. Calling it again
    /// has no further effect.
    /// </summary>
    public void Freeze()
    {
      this.mIsFrozen = true;
    }

    public bool IsFrozen
    {
      get { return this.mIsFrozen; }
    }

    /// <summary>
    /// The check runs before the field is assigned, so a rejected write leaves the previous value
    /// in place.
    /// </summary>
    private void CheckFreeze()
    {
      if (this.IsFrozen)
      {
        throw new IXRARIXException("Frozen analysis information cannot be modified.");
      }
    }

    /// <summary>
    /// Setters store the value as given without range checks, so zero or negative counts are
    /// accepted before freezing.
    /// </summary>
    public int TotalDegreesOfFreedom
    {
      get { return this.mTotalDegreesOfFreedom; }
      set
      {
        this.CheckFreeze();
        this.mTotalDegreesOfFreedom = value;
      }
    }

    public int NumberOfTermsInStiffnessMatrix
    {
      get { return this.mNumberOfTermsInStiffnessMatrix; }
      set
      {
        this.CheckFreeze();
        this.mNumberOfTermsInStiffnessMatrix = value;
      }
    }

    public int NumberOfNodesInFEMModel
    {
      get { return this.mNumberOfNodesInFEMModel; }
      set
      {
        this.CheckFreeze();
        this.mNumberOfNodesInFEMModel = value;
      }
    }

    public int NumberOfMembersInFEModel
    {
      get { return this.mNumberOfMembersInFEModel; }
      set
      {
        this.CheckFreeze();
        this.mNumberOfMembersInFEModel = value;
      }
    }

    public int NumberOfUniqueMembersInFEModel
    {
      get { return this.mNumberOfUniqueMembersInFEModel; }
      set
      {
        this.CheckFreeze();
        this.mNumberOfUniqueMembersInFEModel = value;
      }
    }

    public int NumberOfPlatesInFEModel
    {
      get { return this.mNumberOfPlatesInFEModel; }
      set
      {
        this.CheckFreeze();
        this.mNumberOfPlatesInFEModel = value;
      }
    }

    public int NumberOfUniquePlatesInFEModel
    {
      get { return this.mNumberOfUniquePlatesInFEModel; }
      set
      {
        this.CheckFreeze();
        this.mNumberOfUniquePlatesInFEModel = value;
      }
    }

    public int NumberOfSpringsInFEModel
    {
      get { return this.mNumberOfSpringsInFEModel; }
      set
      {
        this.CheckFreeze();
        this.mNumberOfSpringsInFEModel = value;
      }
    }

    public double MaximumStiffnessDiagonal
    {
      get { return this.mMaximumStiffnessDiagonal; }
      set
      {
        this.CheckFreeze();
        this.mMaximumStiffnessDiagonal = value;
      }
    }

    public double MinimumStiffnessDiagonal
    {
      get { return this.mMinimumStiffnessDiagonal; }
      set
      {
        this.CheckFreeze();
        this.mMinimumStiffnessDiagonal = value;
      }
    }

    public int DOFSThatWereLocked
    {
      get { return this.mDOFSThatWereLocked; }
      set
      {
        this.CheckFreeze();
        this.mDOFSThatWereLocked = value;
      }
    }

    /// <summary>
    /// The field is an ImmutableList, so callers that read this property cannot add, remove or
    /// replace entries. This means freezing also covers the frequency contents, not only the
    /// reference.
    /// </summary>
    public IReadOnlyList<double> LowestFrequencies
    {
      get { return this.mLowestFrequencies; }
      set
      {
        this.CheckFreeze();
        // The incoming list is converted with ToImmutableOrEmpty before it is stored, so the field
        // keeps its ImmutableList type whatever list type the caller passes.
        this.mLowestFrequencies = value.ToImmutableOrEmpty();
      }
    }
  }
}
