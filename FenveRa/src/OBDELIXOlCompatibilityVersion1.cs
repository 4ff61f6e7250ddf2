using System;

namespace FenveRa
{
	/// <summary>Implementation of backward compatibility 'version1'.</summary>
	internal class OBDELIXOlCompatibilityVersion1
	{
		/// <summary>Find the <see cref="OBDELIXOlFormsCollectionItem"/> for the current Folder</summary>
		/// <param name="FormsManager"><see cref="FenveRaManager"/></param>
		/// <param name="FolderObj">The current Explorer Folder object</param>
		/// <returns>The matching item or null.</returns>
		public static OBDELIXOlFormsCollectionItem FindItemByFolder(FenveRaManager FormsManager, object FolderObj)
		{
			// A null folder, or one whose full name is empty, yields no item.
			if(FolderObj == null)
			{
				return null;
			}

			OBDELIXOlFormsCollectionItem result = null;

			int intDefaultType =  0;

			// Determine all forms that are usable for current folder
			intDefaultType = OutlookUtils.GetDefaultItemType(FolderObj);

			string strFolderName = string.Empty;
			strFolderName = OutlookUtils.GetFullFolderName(FolderObj);

			// Four passes, each later match replacing the earlier one, so the priority is
			// FolderName, then FolderNames, then item type, then the '*' wildcard.
			if (strFolderName != string.Empty) 
			{
				// 1st step: Use '*'-Forms
				for(int i = 0; i < FormsManager.Items.Count; i++)
				{
					// Within the wildcard, item-type and FolderName passes, the first enabled item
					// in list order wins.
					if(IsEnableForExplorer(FormsManager.Items[i])
						&& Globals.CompareOBDELIXStrings(FormsManager.Items[i].FolderName, "*"))
					{
						result = FormsManager.Items[i];
						break;
					}
				}

				// 2nd step: Use ItemTypes-Forms (overwrites Step1 if found)
				for(int i = 0; i < FormsManager.Items.Count; i++)
				{
					// You then test the value returned to determine whether a folder of the specified type is the
					// default folder for e-mail messages, appointments, contacts, tasks, journal items, notes, or posts.
					//
					// If the item types match, the folder contains items of the specified default item type.
					// To match explicitly, you can use the outFolderItems_Type_* Flags.
					if(IsEnableForExplorer(FormsManager.Items[i])
						&& Globals.CheckOlExplorerItemTypes(FormsManager.Items[i].ExplorerItemTypes, intDefaultType))
					{
						result = FormsManager.Items[i];
						break;
					}
				}

				// 3rd step: Use FolderNames-Forms (overwrites Step2 if found)
				for(int i = 0; i < FormsManager.Items.Count; i++)
				{
                    if (IsEnableForExplorer(FormsManager.Items[i]) && FormsManager.Items[i].FolderNames != null)
					{
						for(int j = 0; j < FormsManager.Items[i].FolderNames.Count; j++)
						{
							// Configured paths lose their leading backslashes and pass through
							// WithoutLastChar with '\' before matching. This break leaves only the
							// inner loop, so the last matching item in the list wins this pass.
							if(Globals.CompareOBDELIXStrings(Globals.WithoutLastChar(FormsManager.Items[i].FolderNames[j].TrimStart('\\'), Convert.ToChar(@"\")), strFolderName))
							{
								result = FormsManager.Items[i];
								break;
							}
						}
					}
				}

				// 4th step: Use FolderName-Forms (overwrites Step3 if found)
				for(int i = 0; i <= FormsManager.Items.Count -1; i++)
				{
					if(IsEnableForExplorer(FormsManager.Items[i]))
					{
                        if (Globals.CompareOBDELIXStrings(Globals.WithoutLastChar(FormsManager.Items[i].FolderName.TrimStart('\\'), Convert.ToChar(@"\")), strFolderName))
						{
							result = FormsManager.Items[i];
							break;
						}
					}
				}
				return result;
			}
			return null;
		}

		/// <summary>Indicates wether the <see cref="OBDELIXOlFormsCollectionItem"/> can be used for explorer folders.</summary>
		public static bool IsEnableForExplorer(OBDELIXOlFormsCollectionItem Item)
		{
			// An item qualifies only when enabled, it names a form class and a known layout, and
			// it has at least one folder, folder list entry or item type.
			return 
				Item.Enabled &&
				Item.FormClassName.Trim() != string.Empty &&
				Item.ExplorerLayout != OBDELIXOlExplorerLayout.olUnknownLayout &&
                    (Item.FolderName != string.Empty ||
                    Item.FolderNames.Count > 0 || 
                    Item.ExplorerItemTypes != OBDELIXOlExplorerItemTypes.olUnknownItem);
		}

		/// <summary>Returns the current visible form.</summary>
		/// <returns>The current visible form.</returns>
		public static OBDELIXOlForm CurrentForm(FenveRaManager FormsManager)
		{
			// A visible inspector form takes precedence over a visible explorer form.
			OBDELIXOlForm result = GetInspectorForm(FormsManager);
			if(result != null) return result;

			result = GetExplorerForm(FormsManager);
			if(result != null) return result;

            return null;
		}

		/// <summary>Returns a visible explorer form.</summary>
		/// <returns>The visible explorer form or null.</returns>
		public static OBDELIXOlForm GetExplorerForm(FenveRaManager FormsManager)
		{
			// Returns the first visible explorer form in item order, and instances that are not
			// OBDELIXOlForm are skipped.
			for(int index = 0; index < FormsManager.Items.Count; index++)
			{
				for(int formIndex = 0; formIndex < FormsManager.Items[index].formInstances.Count; formIndex++)
				{
					if(FormsManager.Items[index].formInstances[formIndex] is OBDELIXOlForm)
					{
						OBDELIXOlForm aForm = FormsManager.Items[index].formInstances[formIndex];
						if(aForm.IsExplorerForm && aForm.Visible) return aForm;
					}
				}
			}

            return null;
		}

		/// <summary>Returns a visible inspector form.</summary>
		/// <returns>The visible inspector form or null.</returns>
		public static OBDELIXOlForm GetInspectorForm(FenveRaManager FormsManager)
		{
			for(int index = 0; index < FormsManager.Items.Count; index++)
			{
				for(int formIndex = 0; formIndex < FormsManager.Items[index].formInstances.Count; formIndex++)
				{
					if(FormsManager.Items[index].formInstances[formIndex] is OBDELIXOlForm)
					{
						OBDELIXOlForm aForm = FormsManager.Items[index].formInstances[formIndex];
						if(aForm.IsInspectorForm && aForm.Visible) return aForm;
					}
				}
			}

			return null;
		}
	}
}
