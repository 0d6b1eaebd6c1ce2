/*
 * Keeps two stacks of entries of type T for undo and redo, leaving what an entry means to the
 * caller. GetUndo pops the newest undo entry and, when given the current state, pushes it onto the
 * redo stack; GetRedo does the reverse, so passing the current state on each call keeps the two
 * stacks in step. PushUndo leaves the redo stack alone, so callers drop stale redo entries with
 * ClearRedo.
 */
using System.Collections.Generic;

namespace IXRARIX.Core.Utility
{
    // Purpose: Generic utility for providing an undo/redo functionality.

    public class UndoRedoManager<T> where T: class
    {
        private Stack<T> mUndoStack;
        private Stack<T> mRedoStack;

        public UndoRedoManager()
        {
            mUndoStack = new Stack<T>();
            mRedoStack = new Stack<T>();
        }

        #region Undo Operations

        public void PushUndo(T item)
        {
            Debugging.AssertObject(item, "PushUndo item");
            mUndoStack.Push(item);
        }

        public void PushRedo( T redoItem )
        {
            Debugging.AssertObject(redoItem, "PushRedo item");
            mRedoStack.Push(redoItem);
        }

        public bool CanUndo
        {
            get
            {
                return (mUndoStack.Count > 0);
            }
        }

        public int UndoCount
        {
            get
            {
                return mUndoStack.Count;
            }
        }

        /// <summary>
        /// Returns the live stack, so enumeration runs newest first and sees later pushes and pops;
        /// changing the stack while enumerating it throws.
        /// </summary>
        public IEnumerable<T> UndoItems
        {
            get
            {
                return mUndoStack;
            }
        }

        public T GetUndo(T redoItem = null)
        {
            Debugging.AssertCondition((mUndoStack.Count > 0), "Undo stack is empty");
            // Pop on an empty Stack throws InvalidOperationException, so CanUndo should be checked
            // first.
            T result = mUndoStack.Pop();
            if (redoItem != null)
                mRedoStack.Push(redoItem);
            return result;
        }
        #endregion // Undo Operations

        #region Redo Operations

        public bool CanRedo
        {
            get
            {
                return (mRedoStack.Count > 0);
            }
        }

        public int RedoCount
        {
            get
            {
                return mRedoStack.Count;
            }
        }

        public IEnumerable<T> RedoItems
        {
            get
            {
                return mRedoStack;
            }
        }

        public T GetRedo(T undoItem = null)
        {
            Debugging.AssertCondition((mRedoStack.Count > 0), "Undo stack is empty");
            // Same contract as GetUndo with the stacks swapped; check CanRedo first.
            T result = mRedoStack.Pop();
            if (undoItem != null)
                mUndoStack.Push(undoItem);
            return result;
        }
        #endregion // Redo Operations

        #region General Undo/Redo Operations

        public void FlushAll()
        {
            mUndoStack.Clear();
            mRedoStack.Clear();
        }

        public void ClearRedo()
        {
            mRedoStack.Clear();
        }

        #endregion // General Undo/Redo Operations
    }
}
