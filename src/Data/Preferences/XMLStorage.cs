using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace IXRARIX.Data.Preferences
{
	/// <summary>
	/// This storage works in three states. Open moves it to Saving or Loading, and Close always
	/// returns it to Closed. Every call made while Closed does nothing.
	/// </summary>
	public class XMLStorage : IPreferenceStorage
	{
		private enum State
		{
			Closed,
			Saving,
			Loading,
		}

		/// <summary>
		/// Create an instance of XMLStorage
		/// </summary>
		/// <param name="product">product name, this is used in creation of the storage file name</param>
		/// <param name="version">version of the file format</param>
		/// <param name="section">name of the plug-in section, or other specialization</param>
		public XMLStorage(string product, string version, string section)
		{
			Debugging.AssertString(product, "product must be defined");
			Debugging.AssertString(version, "version must be defined");
			Debugging.AssertString(section, "section must be defined");

			mState = State.Closed;

			// The file sits in the user's data folder and is named from the product and section,
			// for example "AppMain.xml".
			DirectoryInfo rootInfo = DataFolders.GetUserFolder(null);
			string fileName = product + section + ".xml";

			mFileName = Path.Combine(rootInfo.FullName, fileName);

			ResetData();
		}

		/// <summary>
		/// Open the store to either save or read data
		/// </summary>
		/// <param name="readData">pass true to read the data else false to save</param>
		/// <returns>true if successful</returns>
		public bool Open(bool readData)
		{
			try
			{
				// The state is cleared first, so a failed load or a thrown exception leaves the
				// storage Closed.
				mState = State.Closed;

				if (readData)
				{
					mDocument = XDocument.Load(mFileName);
					if (mDocument != null)
					{
						mRootElement = mDocument.Root;
						if (mRootElement != null)
						{
							mState = State.Loading;
						}
					}
				}
				else
				{
					// A save always starts from an empty document and replaces the whole file on
					// Close. Categories that are not saved in this pass are lost.
					mDocument = new XDocument(new XElement("Categories"));
					mRootElement = mDocument.Root;
					if (mRootElement != null)
					{
						mState = State.Saving;
					}
				}

				return mRootElement != null;
			}
			catch (Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Push a category name onto the current element stack
		/// </summary>
		/// <param name="categoryName">name to use, it will be made safe</param>
		public void PushCategory(string categoryName)
		{
			if (State.Closed == mState)
				return;
			if (State.Saving == mState)
			{
				mCategoryElements.Push(new XElement(SafeName(categoryName)));
				mCurrentElement = mCategoryElements.Peek();
			}
			else if (State.Loading == mState)
			{
				// On load, a category missing from the file leaves the current element null. Every
				// LoadPreference for that category then returns null.
				mCurrentElement = mRootElement.Element(SafeName(categoryName));
			}
		}

		/// <summary>
		/// Pops the current category off the stack
		/// </summary>
		public void PopCategory()
		{
			if (State.Closed == mState)
				return;
			if (State.Saving == mState)
			{
				// The finished category element is attached to the root only here, so a save
				// without a matching PopCategory drops that category.
				mRootElement.Add(mCurrentElement);
				if (mCategoryElements.Any())
					mCurrentElement = mCategoryElements.Pop();
			}
			else if (State.Loading == mState)
				mCurrentElement = null;
		}

		/// <summary>
		/// Save a name/value pair to the store, if there is no current element, the
		/// preference is ignored (this is not a successful save)
		/// </summary>
		/// <param name="name">preference name</param>
		/// <param name="value">preference value</param>
		public void SavePreference(string name, string value)
		{
			if (State.Closed == mState)
				return;
			Debugging.CheckCondition(mCurrentElement != null);
			if (mCurrentElement != null)
			{
				var element = new XElement(SafeName(name), value);
				mCurrentElement.Add(element);
			}
		}

		/// <summary>
		/// Read a preference value from the store, if there is no current element or the
		/// preference wasn't in the store then return null
		/// </summary>
		/// <param name="name">preference name</param>
		/// <returns>null, or the preference value</returns>
		public string LoadPreference(string name)
		{
			if (State.Closed == mState)
				return null;

            if (mCurrentElement != null)
            {
                var item = mCurrentElement.Element(SafeName(name));
                if (item != null)
                {
                    return item.Value;
                }
            }
			return null;
		}

		/// <summary>
		/// Close the current open capture source, if saving then any changes will be committed
		/// </summary>
		public void Close()
		{
			if (State.Closed == mState)
				return;

			if (State.Saving == mState)
			{
				try
				{
					// A failure while writing is swallowed, so the caller's Save still returns
					// true.
					mDocument.Save(mFileName);
				}
				catch
				{
				}
			}
			ResetData();
		}

		/// <summary>
		/// Reset the internal variables to invalid values
		/// </summary>
		private void ResetData()
		{
			mState = State.Closed;
			mDocument = null;
			mRootElement = null;
			mCurrentElement = null;

			if (mCategoryElements != null)
				mCategoryElements.Clear();

			// A new stack is created, so earlier pushes never carry over between sessions.
			mCategoryElements = new Stack<XElement>();
		}

		/// <summary>
		/// Create a well-formed XML name out of the passed string by 
		/// (1) remove all spaces
		/// (2) XML encode it
		/// </summary>
		/// <param name="name">text to turn into an element name</param>
		/// <returns>the encoded element name</returns>
		private string SafeName(string name)
		{
			// Whitespace is removed before encoding, so "Print Resolution" and "PrintResolution"
			// map to the same element. Names must stay distinct after spaces are removed.
			return XmlConvert.EncodeName(Regex.Replace(name, @"\s+", ""));
		}

		private State mState;
		private string mFileName;
		private XDocument mDocument;
		private XElement mRootElement;
		private Stack<XElement> mCategoryElements;
		private XElement mCurrentElement;
	}
}
