namespace IXRARIX.Core.Utility
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Class hold an array of values, but continuesly calculates extremes (min and max) on Get and Set.
  /// </summary>
  public class ExtremesArray
  {
    private List<double> mList;

    private int mMinIndex = -1;

    private double mMin = DoubleUtility.Big;

    private int mMaxIndex = -1;

    private double mMax = -DoubleUtility.Big;

    private bool mHasNaN;

    /// <summary>
    /// Initializes a new instance of the <see cref="ExtremesArray" /> class.        
    /// </summary>
    /// <param name="size">Size of the array.</param>
    public ExtremesArray(int size)
    {
      Debugging.AssertCondition(size > 0, "size is negative");

      // The list starts full of zeros, with min and max not yet computed.
      mList = new List<double>(new double[size]);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ExtremesArray" /> class.
    /// </summary>
    /// <param name="collection">Collection where data is collected from.</param>
    public ExtremesArray(IList<double> collection)
    {
      Debugging.AssertObject(collection, "collection");
      Debugging.AssertCondition(collection.Count > 0, "collection size");

      mList = new List<double>(collection.Count);
      for (int i = 0; i < collection.Count; i++)
      {
        // A copy is taken, so later changes to collection are not seen.
        mList.Add(collection[i]);
      }
    }

    /// <summary>
    /// Returns the value at a given position.
    /// </summary>
    public double this[int index]
    {
      get
      {
        return mList[index];
      }

      set
      {
        // Any write resets all cached extremes, including the NaN flag, so the next query rescans
        // the whole list.
        mList[index] = value;

        // container dirty so recalc
        mMinIndex = mMaxIndex = -1;
        mMin = DoubleUtility.Big;
        mMax = -DoubleUtility.Big;
        mHasNaN = false;
      }
    }

    /// <summary>
    /// Count of the Array.
    /// </summary>
    public int Count
    {
      get
      {
        return mList.Count;
      }
    }

    /// <summary>
    /// Minimum value in the array.
    /// </summary>
    public double Minimum
    {
      get
      {
        this.FindExtremes();

        return mMin;
      }
    }

    /// <summary>
    /// Index of the minimum value.
    /// </summary>
    public int MinimumIndex
    {
      get
      {
        this.FindExtremes();

        return mMinIndex;
      }
    }

    /// <summary>
    /// Maximum value in the array.
    /// </summary>
    public double Maximum
    {
      get
      {
        this.FindExtremes();

        return mMax;
      }
    }

    /// <summary>
    /// Index of the maximum value.
    /// </summary>
    public int MaximumIndex
    {
      get
      {
        this.FindExtremes();

        return mMaxIndex;
      }
    }

    /// <summary>
    /// Are both values, min and max, zero?
    /// </summary>
    public bool AreAllZero
    {
      get
      {
        this.FindExtremes();

        return DoubleUtility.IsZero(mMin) && DoubleUtility.IsZero(mMax);
      }
    }

    /// <summary>
    /// If the Array has NaN in between.
    /// </summary>
    public bool HasNaN
    {
      // This reads the cached flag without a rescan, so it is only current after Minimum, Maximum
      // or AreAllZero has been read since the last write.
      get { return mHasNaN; }
    }

    /// <summary>
    /// Iterates over the stored values and calculates min and max value.
    /// </summary>
    private void FindExtremes()
    {
      // A negative min index means the cache is stale; an all-NaN scan also leaves it at -1, so
      // the list is rescanned on every query.
      if (mMinIndex < 0)
      {
        for (int i = 0; i < mList.Count; i++)
        {
          // Indexes are visited in order and the comparisons are strict, so ties keep the first
          // index.
          this.SetMinMax(i, mList[i]);
        }
      }
    }

    /// <summary>
    /// Calculates min and max of the given value and index.
    /// </summary>
    /// <param name="index">Index for value.</param>
    /// <param name="value">Value to compare.</param>
    private void SetMinMax(int index, double value)
    {
      // if any are NaN then the entire array has to be marked as NaN
      if (mHasNaN || double.IsNaN(value))
      {
        // Once NaN is seen, min and max stay NaN for the rest of the scan and their indexes keep
        // earlier values.
        mHasNaN = true;
        mMin = double.NaN;
        mMax = double.NaN;
        return; // break out of further calcs
      }

      // Min
      if (value < mMin)
      {
        mMinIndex = index;
        mMin = value;
      }

      // Max
      if (value > mMax)
      {
        mMaxIndex = index;
        mMax = value;
      }
    }
  }
}
