/*
 * Abstract base for project data objects, holding an ID, a trimmed name, a selection flag and a
 * lazily built visual, and relaying change notifications. The ID stays -1 until the project
 * assigns one through PrivateProjectSetID. Once the ID is non-negative, the public Name setter
 * throws through CheckID unless the check is suppressed. Notify wraps a state in
 * DataChangeEventArgs and raises ChangeEvent. OnReferenceNotification answers a referenced
 * object's change by raising its own notification and attaching that result to the incoming args'
 * CascadingEffects, so one change records everything that followed from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;


namespace IXRARIX.Data
{
   public abstract class BaseData : IBaseData, IID
   {
      #region data
      int      mID;
      bool     mSuppressIDCheck;
      string   mName;
      bool     mIsSelected;
      IVisual  mVisual;

      public event EventHandler <DataChangeEventArgs> ChangeEvent;
      #endregion data


      #region virtual IBaseData members

      public abstract string IsValid();

      public virtual void Write(BinaryWriter stream)
      {
         // Only objects that already have an ID are expected to be written.
         Debugging.CheckCondition(ID >= 0);
         // Version tag that Read hands to ReadFile.CheckVersion. The fields after it must stay in
         // the same order as in Read.
         stream.Write(20150429);
         stream.Write(mID);
         stream.Write(mName);
         stream.Write(mIsSelected);
         stream.Write(mSuppressIDCheck);
      }


      public virtual void Read(BinaryReader stream, IReadReference project)
      {
         int v = ReadFile.CheckVersion(stream, "Data", 20150429);
         mID = stream.ReadInt32();
         SetName(stream.ReadString());
         mIsSelected = stream.ReadBoolean();
         // Streams at or below this version lack the suppress flag, so in that case the field
         // keeps its current value.
         if (v > 20140923)
            mSuppressIDCheck = stream.ReadBoolean();
         // Drops the cached visual so the Visual getter builds a fresh one.
         mVisual = null;
      }

      /// <summary>
      /// The XML form carries only ID and Name; selection, visual and suppression are reset.
      /// </summary>
      public virtual void Read(XElement xData, IReadReference project)
      {
         mID = XML.ParseInt(xData, "ID");
         SetName(XML.ParseString(xData, "Name", false));
         mIsSelected = false;
         mVisual = null;
         mSuppressIDCheck = false;
      }

      #endregion virtual IBaseData members
      #region construction

      protected BaseData(string name)
      {
         mID      = -1;
         SetName(name);
         mIsSelected = false;
         mVisual = null;
         mSuppressIDCheck = false;
      }

      /// <summary>
      /// Only the name is copied. The copy gets ID -1, so it is unregistered and its Name can be
      /// set freely.
      /// </summary>
      protected BaseData(BaseData d)
      {
         Debugging.AssertObject(d, "data to copy in Data");
         SetName(d.mName);
         mID = -1;
         mIsSelected = false;
         mVisual = null;
         mSuppressIDCheck = false;
      }

      #endregion construction

      #region events and messaging

      public int ID
      {
         get { return mID; }
      }

      /// <summary>
      /// Throws when the object is registered (ID &gt;= 0) and suppression is off.
      /// </summary>
      protected virtual void CheckID()
      {
         if (ID >= 0 && !mSuppressIDCheck)
         {
            Debugging.CheckCondition(false);


            // Frame 1 is the method that called CheckID, such as the Name setter, and frame 2 is
            // its caller; the message names both. If any lookup fails, the message stays "Nope".
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();

            string assertString = "Nope";
            try
            {
               String m = st.GetFrame(1).GetMethod().Name;
               String d = st.GetFrame(1).GetMethod().ReflectedType.ToString();
               String p = st.GetFrame(2).GetMethod().ReflectedType.ToString();
               String k = st.GetFrame(2).GetMethod().Name;
               assertString = string.Format("Invalid modification, {0} ({1}) can't directly modify {2} ({3}).", p, k, d, m);
            }
            catch { }

            throw new IXRARIXException(assertString);

         }
      }


      public virtual string Name
      {
         get { return mName; }
         set
         {
            CheckID();
            SetName(value);
         }
      }

      /// <summary>
      /// A null or whitespace name leaves mName unchanged. Otherwise it is trimmed, so "  Beam " is
      /// stored as "Beam".
      /// </summary>
      protected void SetName(string newName)
      {
         if (!string.IsNullOrWhiteSpace(newName))
         {
            mName = newName.Trim();
         }
         else
            Debugging.CheckCondition(false);
      }

      public override string ToString()
      {
         return string.Format("{0}, {1}", Name, mID);
      }

      public virtual DataChangeEventArgs NotifyDelete()
      {
         // This resets the ID to -1 before handlers run, so afterwards the object ignores
         // reference notifications and CheckID no longer throws.
         PrivateProjectDelete();
         return Notify(DataState.NeedsDelete);
      }

      /// <summary>
      /// Each overload that takes args adds the notification it raises to args.CascadingEffects,
      /// building a tree of follow-on effects.
      /// </summary>
      protected void NotifyDelete(DataChangeEventArgs args)
      {
         var cascadingArgs = NotifyDelete();
         args.CascadingEffects.Add(cascadingArgs);
      }

      public DataChangeEventArgs NotifyModify()
      {
         return Notify(DataState.Modified);
      }

      protected void NotifyModify(DataChangeEventArgs args)
      {
         var cascadingArgs = NotifyModify();
         args.CascadingEffects.Add(cascadingArgs);
      }

      public IEnumerable<BaseData> GetObservers()
      {
         // Raises an Unchanged notification only to read the observers gathered in the resulting
         // args while ChangeEvent handlers ran.
         return NotifyUnchanged().AllObservers;
      }

      public IReadOnlyList<T>      GetObservers<T>() where T : BaseData
      {
         // Keeps only observers of type T, dropping those that fail the cast.
         return GetObservers().Select(o => (o as T)).Where(t => t != null).ToList();
      }
      protected DataChangeEventArgs NotifyUnchanged()
      {
         return Notify(DataState.Unchanged);
      }

      protected void NotifyUnchanged(DataChangeEventArgs args)
      {
         var cascadingArgs = NotifyUnchanged();
         args.CascadingEffects.Add(cascadingArgs);
      }


      DataChangeEventArgs NotifyInvalid()
      {
         return Notify(DataState.Invalid);
      }

      protected void NotifyInvalid(DataChangeEventArgs args)
      {
         var cascadingArgs = NotifyInvalid();
         args.CascadingEffects.Add(cascadingArgs);
      }

      DataChangeEventArgs Notify(DataState state)
      {
         DataChangeEventArgs args = new DataChangeEventArgs(this, state);
         // The local copy keeps a handler that unsubscribes between the null check and the call
         // from causing a null call.
         var ev = ChangeEvent;
         if (ev != null)
         {
            ev(this, args);
         }
         return args;
      }

      protected virtual void OnReferenceNotification(object sender, DataChangeEventArgs args)
      {
         // Unregistered objects (ID -1) ignore their references' changes.
         if (mID > -1)
         {
            switch (args.State)
            {
               case DataState.Unchanged: NotifyUnchanged(args); break;
               // A modified reference forces revalidation. IsValid returns null when valid, so a
               // failing check turns Modified into Invalid.
               case DataState.Modified: if (IsValid()==null) NotifyModify(args); else NotifyInvalid(args); break;
               case DataState.NeedsDelete: NotifyDelete(args); break;
               case DataState.Invalid: NotifyInvalid(args); break;
               // Any other state value is unexpected.
               default: Debugging.CheckCondition(false); break;
            }
         }
      }
      #endregion events and messaging

      #region messages from or about project
      public virtual void PrivateProjectSetID(int id)
      {
         
         mID = id;
      }

      public void PrivateProjectRename(string newName)
      {
         Debugging.AssertString(newName, "newName must not be null or empty");
         SetName(newName);
      }

      /// <summary>
      /// Requires a valid object of exactly the same runtime type. At this level only the name is
      /// taken over.
      /// </summary>
      public virtual void PrivateProjectAssignment(IBaseData idata)
      {
         BaseData d = idata as BaseData;
         Debugging.AssertObject(d, "object sent to PrivateProjectAssignment was null");
         Debugging.AssertCondition(GetType() == d.GetType(), "private project assignment can only be used with object of the same type");
         // by checking IsValid here, we deal with set sub-references that were already validated.
         Debugging.CheckCondition(d.IsValid() == null);
         SetName(d.Name);
      }

      public void PrivateProjectSuppressIDCheck(bool suppress)
      {
         mSuppressIDCheck = suppress;
      }

      public enum SelectAction {Set, Unset, Toggle}
      public virtual void PrivateProjectSelect(SelectAction action)
      {
         if (action == SelectAction.Set)
            mIsSelected = true;
         else if (SelectAction.Unset == action)
            mIsSelected = false;
         else if (SelectAction.Toggle == action)
         {
            mIsSelected = !mIsSelected;
         }
      }

      public virtual bool IsSelected
      {
         get
         {
            return mIsSelected;
         }
      }

      /// <summary>
      /// By default an object handles its own selection.
      /// </summary>
      public virtual bool DefersSelection

      {
         get { return false; }
      }

      #endregion messages to or about project

      #region project functions that send messages to data

      public virtual void PrivateProjectDelete()
      {
         mID          = -1;
         mIsSelected  = false;
      }

      #endregion

      #region Visuals
      protected virtual void CreateVisual()
      {
      }

      /// <summary>
      /// CreateVisual does nothing here, so unless an override or SetVisual provides one, this
      /// returns null each time.
      /// </summary>
      public virtual IVisual Visual
      {
         get
         {
            if (mVisual == null) // if we have no visual, and we need one, create it.
               CreateVisual();
            return mVisual;
         }
      }

      public bool HasVisual
      {
         get { return (mVisual != null); }
      }

      public virtual void ResetVisual()
      {
         mVisual = null;
      }

      public virtual void SetVisual(IVisual v)
      {
         mVisual = v;
      }

      public virtual bool IsGraphicsVisible
      {
         get
         {
            try
            {
               // HasVisual is tested first so that asking about visibility never creates a visual.
               // Any exception counts as not visible.
               return HasVisual && Visual.CurrentlyVisible;
            }
            catch
            {
               return false;
            }
         }
      }
      #endregion
   }
}
