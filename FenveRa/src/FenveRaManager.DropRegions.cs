using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

namespace FenveRa
{
	/// <summary>
	/// Use the FenveRaManager component to embed your WinForms user controls (hosted within OBDELIXOlForms) into various Outlook UI regions. 
	/// </summary>  
	/// <remarks>
	/// The following Outlook regions are supported: explorer inline response area, explorer Reading Pane, explorer left subpane, explorer right subpane, explorer top subpane, 
	/// explorer bottom subpane, inspector inline response section, inspector region, inspector left subpane, inspector right subpane, 
	/// inspector top subpane and inspector bottom subpane.
	///<para>You can specify whether a form should or shouldn't be shown for a specific Outlook item type or for an IPM item class.
	///You can embed a form on Outlook explorers or inspectors for all or only for one particular folder or open Outlook item.
	///You can also specify the visibility of a form - whether you want it to be always shown or conditionally depending on the state of your WinForms control, 
	///for example, its visible or not visible.</para>
	///<para>You can show any number of OBDELIXOlForms on any number of explorers or inspectors. Use the OBDELIXOlForm's AllowedDropRegions property reserved to 
	///Explorer and Inspector respectively to specify where it should and should not be allowed dropping in the Outlook UI.</para>  
	///
	/// </remarks> 
	///  
	public sealed partial class FenveRaManager : System.ComponentModel.Component
	{
		#region Public Members

		/// <summary>
		/// Returns a reference to the Outlook.Application (a COM object).
		/// </summary>  
		/// <remarks>
		/// This is a COM object, not an Outlook-specific type. Therefore, cast the value to its type before assignment. 
		/// The type is Microsoft.Office.Interop.Outlook._Application for VSTO 2005 SE add-ins compiled with Outlook 2000,
		/// Outlook 2002 or Outlook 2003 PIAs and for VSTO 2005 add-ins compiled with Outlook 2000 or Outlook 2002 PIAs;
		/// Microsoft.Office.Interop.Outlook.Application for VSTO 2005 SE add-ins compiled with Outlook 2007 PIAs and for VSTO 2005 add-ins compiled with Outlook 2003 PIAs.
		///  The type is Microsoft.Office.Interop.Outlook.Application for VSTO 2005 SE add-ins compiled with Outlook 2010 PIAs.
		/// <para>
		/// Get a reference to the Outlook.Application object:
		/// <para>
		/// <code>
		/// private void ThisAddIn_Startup(object sender, System.EventArgs e)
		///	{
		///	    // Keep a reference to the Outlook Application
		///		Outlook.Application myApp = this.OBDELIXOlFormsManager1.OutlookAppObj as Outlook.Application;
		///	}
		/// </code>
		/// </para>
		/// </para>
		/// </remarks>
		[Browsable(false)]
		[Description("Returns a reference to the Outlook.Application (a COM object).")]
		public object OutlookAppObj
		{
			get
			{
				return this.OutlookApplication;
			}
		}

		/// <summary>
		/// Returns the handle of a newly created inspector window.
		/// </summary>  
		/// <param name="outlookWindow">
		/// An Outlook.Inspector object reference.
		/// </param>
		/// <returns>
		/// Returns the handle of a newly created inspector window.
		/// </returns>
		/// <remarks>
		/// This method is applicable only to newly created inspector of the mail or post item type or of the  IPM.Note custom message class, IPM.Contact, IPM.Appointment, IPM.Task and IPM.Journal item types. 
        /// You will get an exception when you call this method to get the handle of newly created inspector windows of any other 
        /// item types because Outlook doesn't call the OBDELIXOlFormsManager1.OBDELIXNewInspector event for these items. 
        /// </remarks> 
        public IntPtr GetOutlookWindowHandle(object outlookWindow)
		{
			if (outlookWindow != null)
			{
				// The item's Class property is read late-bound through reflection, so any COM
				// object exposing Class works without a typed interop reference. Convert.ToInt32
				// turns the boxed result into a plain int for the switch.
				int classID = Convert.ToInt32(outlookWindow.GetType().InvokeMember(
					"Class", System.Reflection.BindingFlags.GetProperty, null, outlookWindow, new object[] { }));
				// MAPI Inspector & Explorer.
				switch (classID)
				{
					// Only these two class values are accepted, and both take the same path. Every
					// other value throws below rather than returning IntPtr.Zero, so callers must
					// tell an unsupported window apart from a null one.
					case 34:
						// The trailing true is passed the same way for both accepted classes.
						return OutlookUtils.GetNewInspectorWindowHandle(outlookWindow, this.OutlookVersion, true);
					case 35:
						return OutlookUtils.GetNewInspectorWindowHandle(outlookWindow, this.OutlookVersion, true);
					// A null window returns IntPtr.Zero further down, but a non-null window of any
					// other class throws.
					default:
						throw new Exception(string.Format("The '{0}' Outlook class is not supported by this method.", classID));
				}
			}
			else
				return IntPtr.Zero;
		}

		/// <summary>
		/// A collection of items that manage form embedding.
		/// </summary>
		/// <remarks>
		/// <para>Add items to this collection to specify the WinForms user control (hosted within an OBDELIXOlForm) to be shown in an Outlook region and other aspects of form embedding.</para>
		/// </remarks>
		[SupportedInVisualDesigner]
		[Description("A collection of items that manage form embedding. Every item (of the OBDELIXOlFormsCollectionItem type) specifies the form (of the OBDELIXOlForm type) to be embedded as well as the position and other aspects of form embedding.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public OBDELIXOlFormsCollection Items
		{
			get { return this.items; }
			set { this.items = value; }
		}

		/// <summary>
		/// The default shown in the designer is OBDELIXOlVisualStyle.Default. Any other value is
		/// serialized into the designer code.
		/// </summary>
		[Category("Add-in Express")]
		[DefaultValue(OBDELIXOlVisualStyle.Default)]
		[Description("Gets or sets the visual style of Outlook regions.")]
		public OBDELIXOlVisualStyle VisualStyle
		{
			get { return this.visualStyle; }
			set { this.visualStyle = value; }
		}
		
		internal event ExplorerActivate_EventHandler OnExplorerActivate
		{
			add { this.explorerActivateHandler += value; }
			remove { this.explorerActivateHandler -= value; }
		}
		
		/// <summary>
		/// Occurs before an Outlook explorer goes to a new folder, either as a result of user action or through program code.
		/// </summary> 
		/// <remarks>
		///  <para>An OBDELIXBeforeFolderSwitchEx event occurs immediately before Outlook begins to display a new folder in the main window. 
		///  Use this event to get a reference to the new folder or item. </para>  
		/// <para>
		/// <code>
		/// private void obdelixOlFormsManager1_OBDELIXBeforeFolderSwitchEx(object sender, ObroVik.OL.OBDELIXBeforeFolderSwitchEx_EventArgs e)
		/// {
		///    ObroVik.OL.OBDELIXOlExplorerWrapperEntries name = (ObroVik.OL.OBDELIXOlExplorerWrapperEntries )e.Folder as ObroVik.OL.OBDELIXOlExplorerWrapperEntries;
		///    
		///		if (name !=null)
		///    	{
		///  	    //checks if the new folder is the default Outlook Tasks folder
		///         if (name.DefaultFolderType == Outlook.OlDefaultFolders.olFolderTasks)
		///         {
		///				//ensures that the new folder is not the Outlook Tasks folder
		///				e.Cancel = true;
		///			}
		///		}
		///</code> 
		/// </para>
		/// </remarks> 
		/// 
		[Category("Add-in Express")]
		[Description("Occurs before an Outlook explorer goes to a new folder, either as a result of user action or through program code.")]
		public event FenveRaManager.BeforeFolderSwitchEx_EventHandler OBDELIXBeforeFolderSwitchEx
		{
			add { this.beforeFolderSwitchExHandler += value; }
			remove { this.beforeFolderSwitchExHandler -= value; }
		}
		
		/// <summary>
		/// Occurs when an Outlook explorer goes to a new folder, either as a result of user action or through program code. Set ShowForm to False to prevent any OBDELIXOlForm showing and prevent OBDELIXFolderSwitch to fire.
		/// </summary> 
		/// <remarks>
		/// The OBDELIXFolderSwitch event occurs immediately after Outlook completes rendering a new folder in the main window. 
		/// </remarks> 
		[Description("Occurs when an Outlook explorer goes to a new folder, either as a result of user action or through program code. Set ShowForm to False to prevent any OBDELIXOlForm showing and prevent OBDELIXFolderSwitch to fire.")]
		[Category("Add-in Express")]
		public event FenveRaManager.FolderSwitch_EventHandler OBDELIXFolderSwitch
		{
			add { this.folderSwitchHandler += value; }
			remove { this.folderSwitchHandler -= value; }
		}

		/// <summary>
		/// This member supports the Add-in Express infrastructure and is not intended to be used directly from your code.
		/// </summary>
		internal static OBDELIXOlInspectorAllowedDropRegions ConvertLayoutToAllowedDropRegion(OBDELIXOlInspectorLayout Layout)
		{
			// Both CompleteReplacement and any unlisted layout map to Unknown. Only the five pane
			// layouts have a matching drop-region flag.
			switch (Layout)
			{
				case OBDELIXOlInspectorLayout.BottomSubpane:
					return OBDELIXOlInspectorAllowedDropRegions.BottomSubpane;
				case OBDELIXOlInspectorLayout.InspectorRegion:
					return OBDELIXOlInspectorAllowedDropRegions.InspectorRegion;
				case OBDELIXOlInspectorLayout.LeftSubpane:
					return OBDELIXOlInspectorAllowedDropRegions.LeftSubpane;
				case OBDELIXOlInspectorLayout.RightSubpane:
					return OBDELIXOlInspectorAllowedDropRegions.RightSubpane;
				case OBDELIXOlInspectorLayout.TopSubpane:
					return OBDELIXOlInspectorAllowedDropRegions.TopSubpane;
				case OBDELIXOlInspectorLayout.Unknown:
					return OBDELIXOlInspectorAllowedDropRegions.Unknown;
				case OBDELIXOlInspectorLayout.CompleteReplacement:
					return OBDELIXOlInspectorAllowedDropRegions.Unknown;
				default:
					return OBDELIXOlInspectorAllowedDropRegions.Unknown;
			}
		}

		/// <summary>
		/// This member supports the Add-in Express infrastructure and is not intended to be used directly from your code.
		/// </summary>
		internal static OBDELIXOlExplorerLayout ConvertObdelixDockPositionToOBDELIXOlExplorerLayout(Extensions.ObdelixDockPosition position)
		{
			// Any dock position not listed becomes Unknown instead of raising an error.
			switch (position)
			{
				case Extensions.ObdelixDockPosition.dockLeft:
					return OBDELIXOlExplorerLayout.DockLeft;
				case Extensions.ObdelixDockPosition.dockTop:
					return OBDELIXOlExplorerLayout.DockTop;
				case Extensions.ObdelixDockPosition.dockRight:
					return OBDELIXOlExplorerLayout.DockRight;
				case Extensions.ObdelixDockPosition.dockBottom:
					return OBDELIXOlExplorerLayout.DockBottom;

				default:
					return OBDELIXOlExplorerLayout.Unknown;
			}

		}
		/// <summary>
		/// This member supports the Add-in Express infrastructure and is not intended to be used directly from your code.
		/// </summary>
		internal static Extensions.ObdelixDockPosition ConvertOBDELIXOlExplorerLayoutToObdelixDockPosition(OBDELIXOlExplorerLayout ExplorerLayout)
		{
			// Unlike the opposite conversion, this one throws for Unknown and for any other layout
			// that is not a dock position. Callers must pass one of the four dock layouts.
			switch (ExplorerLayout)
			{
				case OBDELIXOlExplorerLayout.DockLeft:
					return Extensions.ObdelixDockPosition.dockLeft;
				case OBDELIXOlExplorerLayout.DockTop:
					return Extensions.ObdelixDockPosition.dockTop;
				case OBDELIXOlExplorerLayout.DockRight:
					return Extensions.ObdelixDockPosition.dockRight;
				case OBDELIXOlExplorerLayout.DockBottom:
					return Extensions.ObdelixDockPosition.dockBottom;

				default:
					throw new Exception("ConvertOBDELIXOlExplorerLayoutToObdelixDockPosition: no suitable ExplorerLayout");
			}

		}

		/// <summary>
		/// A drop is allowed only when both the item-type check and the layout check pass. Each
		/// check scans all inspector regions on its own, so the two can be satisfied by different
		/// regions of the same item.
		/// </summary>
		internal bool CheckInspectorAllowedDropRegion(OBDELIXOlFormsCollectionItem Item, Extensions.ObdelixItemType RegionItemType,
			Extensions.OBDELIXWindowLayout RegionWindowLayout, OBDELIXOlInspectorItemTypes DragContextInspectorItemType, OBDELIXOlMailPostInspectorType DragContextMailInspectorType)
		{
			bool compareInspectorAllowedDropRegionsAndObdelixItemType = false;
			bool compareInspectorAllowedDropRegionsAndWindowLayout = false;
			// Both comparisons always run, even when the first one already rules the drop out.
			compareInspectorAllowedDropRegionsAndObdelixItemType = CompareInspectorAllowedDropRegionsAndObdelixItemType(Item,
				RegionItemType, DragContextInspectorItemType, DragContextMailInspectorType);
			compareInspectorAllowedDropRegionsAndWindowLayout = CompareInspectorAllowedDropRegionsAndWindowLayout(
				Item, RegionWindowLayout);
			if (compareInspectorAllowedDropRegionsAndObdelixItemType == true)
			{
				return (compareInspectorAllowedDropRegionsAndWindowLayout);
			}
			return false;
		}

		/// <summary>
		/// This tries every inspector region the item allows and accepts the first match. It
		/// depends only on whether some allowed region exists, because the region type is worked
		/// out from the drag context and not from the region itself.
		/// </summary>
		internal bool CompareInspectorAllowedDropRegionsAndObdelixItemType(OBDELIXOlFormsCollectionItem Item, Extensions.ObdelixItemType ItemType, OBDELIXOlInspectorItemTypes InspectorItemType, OBDELIXOlMailPostInspectorType MailPostInspectorType)
		{
			if (CompareInspectorAllowedDropRegionsAndObdelixItemType(Item, ItemType, InspectorItemType, MailPostInspectorType, OBDELIXOlInspectorAllowedDropRegions.InspectorRegion))
				return true;
			if (CompareInspectorAllowedDropRegionsAndObdelixItemType(Item, ItemType, InspectorItemType, MailPostInspectorType, OBDELIXOlInspectorAllowedDropRegions.BottomSubpane))
				return true;
			if (CompareInspectorAllowedDropRegionsAndObdelixItemType(Item, ItemType, InspectorItemType, MailPostInspectorType, OBDELIXOlInspectorAllowedDropRegions.LeftSubpane))
				return true;
			if (CompareInspectorAllowedDropRegionsAndObdelixItemType(Item, ItemType, InspectorItemType, MailPostInspectorType, OBDELIXOlInspectorAllowedDropRegions.RightSubpane))
				return true;
			if (CompareInspectorAllowedDropRegionsAndObdelixItemType(Item, ItemType, InspectorItemType, MailPostInspectorType, OBDELIXOlInspectorAllowedDropRegions.TopSubpane))
				return true;

			return false;
		}
		internal bool CompareInspectorAllowedDropRegionsAndObdelixItemType(OBDELIXOlFormsCollectionItem Item, Extensions.ObdelixItemType ItemType, 
			OBDELIXOlInspectorItemTypes InspectorItemType, OBDELIXOlMailPostInspectorType MailPostInspectorType, OBDELIXOlInspectorAllowedDropRegions AllowedDropRegion)
		{
			// A flag counts as allowed only when all of its bits are set in the item's mask. For
			// example, with a mask of LeftSubpane | TopSubpane, LeftSubpane passes and
			// RightSubpane fails.
			if ((Item.InspectorAllowedDropRegions & AllowedDropRegion) == AllowedDropRegion)
			{
				// The region type comes from the drag context alone, so every allowed region gives
				// the same answer for the same inputs.
				Extensions.ObdelixItemType RegionItemType = GetInspectorAllowedDropObdelixItemType(
					InspectorItemType, MailPostInspectorType);
				if (RegionItemType == ItemType)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The scan order differs from the item-type scan, but the result does not, because any
		/// single match returns true.
		/// </summary>
		internal bool CompareInspectorAllowedDropRegionsAndWindowLayout(OBDELIXOlFormsCollectionItem Item, Extensions.OBDELIXWindowLayout WindowLayout)
		{
			if (CompareInspectorAllowedDropRegionsAndWindowLayout(Item, WindowLayout, OBDELIXOlInspectorAllowedDropRegions.BottomSubpane))
				return true;
			if (CompareInspectorAllowedDropRegionsAndWindowLayout(Item, WindowLayout, OBDELIXOlInspectorAllowedDropRegions.InspectorRegion))
				return true;
			if (CompareInspectorAllowedDropRegionsAndWindowLayout(Item, WindowLayout, OBDELIXOlInspectorAllowedDropRegions.LeftSubpane))
				return true;
			if (CompareInspectorAllowedDropRegionsAndWindowLayout(Item, WindowLayout, OBDELIXOlInspectorAllowedDropRegions.RightSubpane))
				return true;
			if (CompareInspectorAllowedDropRegionsAndWindowLayout(Item, WindowLayout, OBDELIXOlInspectorAllowedDropRegions.TopSubpane))
				return true;

			return false;


		}

		internal bool CompareInspectorAllowedDropRegionsAndWindowLayout(OBDELIXOlFormsCollectionItem Item, Extensions.OBDELIXWindowLayout WindowLayout, OBDELIXOlInspectorAllowedDropRegions AllowedDropRegion)
		{
			if ((Item.InspectorAllowedDropRegions & AllowedDropRegion) == AllowedDropRegion)
			{
				// The layout is derived from the region flag, so the match succeeds only when the
				// window's layout equals the layout that region maps to.
				Extensions.OBDELIXWindowLayout RegionWindowLayout = GetInspectorObdelixLayout(AllowedDropRegion);
				if (RegionWindowLayout == WindowLayout)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// This works like the inspector check: the item type must match some allowed region, and
		/// the layout must match some allowed region within the family that suits the region's item
		/// type.
		/// </summary>
		internal bool CheckExplorerAllowedDropRegion(OBDELIXOlFormsCollectionItem Item, Extensions.ObdelixItemType RegionItemType,
			Extensions.OBDELIXWindowLayout RegionWindowLayout, OBDELIXOlExplorerItemTypes DragContextExplorerItemType)
		{
			bool compareExplorerAllowedDropRegionsAndObdelixItemType = false;
			bool compareExplorerAllowedDropRegionsAndWindowLayout = false;
			compareExplorerAllowedDropRegionsAndObdelixItemType = CompareExplorerAllowedDropRegionsAndObdelixItemType(Item,
				RegionItemType, DragContextExplorerItemType);
			// The layout check is given the region's item type so that it only considers regions
			// of the matching family, such as reading-pane regions for the reading pane.
			compareExplorerAllowedDropRegionsAndWindowLayout = CompareExplorerAllowedDropRegionsAndWindowLayout(Item,
				RegionItemType, RegionWindowLayout);
			if (compareExplorerAllowedDropRegionsAndObdelixItemType == true)
			{
				return (compareExplorerAllowedDropRegionsAndWindowLayout);
			}
			return false;
		}

		/// <summary>
		/// Regions are tried in a fixed order, and the first one the item allows and whose derived
		/// type equals ItemType wins. Because it stops at the first success, the order only affects
		/// speed, not the result.
		/// </summary>
		internal bool CompareExplorerAllowedDropRegionsAndObdelixItemType(OBDELIXOlFormsCollectionItem Item, Extensions.ObdelixItemType ItemType, OBDELIXOlExplorerItemTypes ExplorerItemType)
		{
			if (CompareExplorerAllowedDropRegionsAndObdelixItemType(Item, ItemType, ExplorerItemType, OBDELIXOlExplorerAllowedDropRegions.BottomNavigationPane))
				return true;
			if (CompareExplorerAllowedDropRegionsAndObdelixItemType(Item, ItemType, ExplorerItemType, OBDELIXOlExplorerAllowedDropRegions.BottomTodoBar))
				return true;
			if (CompareExplorerAllowedDropRegionsAndObdelixItemType(Item, ItemType, ExplorerItemType, OBDELIXOlExplorerAllowedDropRegions.FolderView))
				return true;

			if (CompareExplorerAllowedDropRegionsAndObdelixItemType(Item, ItemType, ExplorerItemType, OBDELIXOlExplorerAllowedDropRegions.BottomSubpane))
				return true;
			if (CompareExplorerAllowedDropRegionsAndObdelixItemType(Item, ItemType, ExplorerItemType, OBDELIXOlExplorerAllowedDropRegions.LeftSubpane))
				return true;
			if (CompareExplorerAllowedDropRegionsAndObdelixItemType(Item, ItemType, ExplorerItemType, OBDELIXOlExplorerAllowedDropRegions.RightSubpane))
				return true;
			if (CompareExplorerAllowedDropRegionsAndObdelixItemType(Item, ItemType, ExplorerItemType, OBDELIXOlExplorerAllowedDropRegions.TopSubpane))
				return true;

			if (CompareExplorerAllowedDropRegionsAndObdelixItemType(Item, ItemType, ExplorerItemType, OBDELIXOlExplorerAllowedDropRegions.ReadingPane))
				return true;

			if (CompareExplorerAllowedDropRegionsAndObdelixItemType(Item, ItemType, ExplorerItemType, OBDELIXOlExplorerAllowedDropRegions.LeftReadingPane))
				return true;
			if (CompareExplorerAllowedDropRegionsAndObdelixItemType(Item, ItemType, ExplorerItemType, OBDELIXOlExplorerAllowedDropRegions.RightReadingPane))
				return true;
			if (CompareExplorerAllowedDropRegionsAndObdelixItemType(Item, ItemType, ExplorerItemType, OBDELIXOlExplorerAllowedDropRegions.TopReadingPane))
				return true;
			if (CompareExplorerAllowedDropRegionsAndObdelixItemType(Item, ItemType, ExplorerItemType, OBDELIXOlExplorerAllowedDropRegions.BottomReadingPane))
				return true;

			//VSTA Dockable Panel
			if (CompareExplorerAllowedDropRegionsAndObdelixItemType(Item, ItemType, ExplorerItemType, OBDELIXOlExplorerAllowedDropRegions.DockBottom))
				return true;
			if (CompareExplorerAllowedDropRegionsAndObdelixItemType(Item, ItemType, ExplorerItemType, OBDELIXOlExplorerAllowedDropRegions.DockLeft))
				return true;
			if (CompareExplorerAllowedDropRegionsAndObdelixItemType(Item, ItemType, ExplorerItemType, OBDELIXOlExplorerAllowedDropRegions.DockRight))
				return true;
			if (CompareExplorerAllowedDropRegionsAndObdelixItemType(Item, ItemType, ExplorerItemType, OBDELIXOlExplorerAllowedDropRegions.DockTop))
				return true;

			return false;
		}
		internal bool CompareExplorerAllowedDropRegionsAndObdelixItemType(OBDELIXOlFormsCollectionItem Item, Extensions.ObdelixItemType ItemType, OBDELIXOlExplorerItemTypes ExplorerItemType, OBDELIXOlExplorerAllowedDropRegions AllowedDropRegion)
		{
			// The same all-bits rule applies as for inspector regions.
			if ((Item.ExplorerAllowedDropRegions & AllowedDropRegion) == AllowedDropRegion)
			{
				Extensions.ObdelixItemType RegionItemType = GetExplorerAllowedDropObdelixItemType(AllowedDropRegion, ExplorerItemType);
				if (RegionItemType == ItemType)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// An unknown item type never allows a drop. Any type not listed in this switch also falls
		/// through to false.
		/// </summary>
		internal bool CompareExplorerAllowedDropRegionsAndWindowLayout(OBDELIXOlFormsCollectionItem Item, Extensions.ObdelixItemType RegionItemType,
			Extensions.OBDELIXWindowLayout WindowLayout)
		{
			switch (RegionItemType)
			{
				case Extensions.ObdelixItemType.OlUnknown:
					return false;
				case Extensions.ObdelixItemType.OlMail:
				case Extensions.ObdelixItemType.OlAppointment:
				case Extensions.ObdelixItemType.OlContact:
				case Extensions.ObdelixItemType.OlJournal:
				case Extensions.ObdelixItemType.OlNote:
				// All ordinary folder item types share the folder view and the four subpanes.
				case Extensions.ObdelixItemType.OlTask:

					if (CompareExplorerAllowedDropRegionsAndWindowLayout(Item, WindowLayout, OBDELIXOlExplorerAllowedDropRegions.FolderView))
						return true;

					if (CompareExplorerAllowedDropRegionsAndWindowLayout(Item, WindowLayout, OBDELIXOlExplorerAllowedDropRegions.BottomSubpane))
						return true;
					if (CompareExplorerAllowedDropRegionsAndWindowLayout(Item, WindowLayout, OBDELIXOlExplorerAllowedDropRegions.LeftSubpane))
						return true;
					if (CompareExplorerAllowedDropRegionsAndWindowLayout(Item, WindowLayout, OBDELIXOlExplorerAllowedDropRegions.RightSubpane))
						return true;
					if (CompareExplorerAllowedDropRegionsAndWindowLayout(Item, WindowLayout, OBDELIXOlExplorerAllowedDropRegions.TopSubpane))
						return true;
					break;

				// The folder list and the navigation pane both map to BottomNavigationPane. Which
				// of the two applies depends on the Outlook version, as worked out in
				// GetExplorerAllowedDropObdelixItemType.
				case Extensions.ObdelixItemType.OlFolderList: //NavPane / OutlBar
				case Extensions.ObdelixItemType.OlNavigationPane: //NavPane / NavModule
					if (CompareExplorerAllowedDropRegionsAndWindowLayout(Item, WindowLayout, OBDELIXOlExplorerAllowedDropRegions.BottomNavigationPane))
						return true;
					break;
				case Extensions.ObdelixItemType.OlReadingPane:
					if (CompareExplorerAllowedDropRegionsAndWindowLayout(Item, WindowLayout, OBDELIXOlExplorerAllowedDropRegions.ReadingPane))
						return true;

					if (CompareExplorerAllowedDropRegionsAndWindowLayout(Item, WindowLayout, OBDELIXOlExplorerAllowedDropRegions.LeftReadingPane))
						return true;
					if (CompareExplorerAllowedDropRegionsAndWindowLayout(Item, WindowLayout, OBDELIXOlExplorerAllowedDropRegions.RightReadingPane))
						return true;
					if (CompareExplorerAllowedDropRegionsAndWindowLayout(Item, WindowLayout, OBDELIXOlExplorerAllowedDropRegions.TopReadingPane))
						return true;
					if (CompareExplorerAllowedDropRegionsAndWindowLayout(Item, WindowLayout, OBDELIXOlExplorerAllowedDropRegions.BottomReadingPane))
						return true;
					break;
				case Extensions.ObdelixItemType.OlTodoBar:
					if (CompareExplorerAllowedDropRegionsAndWindowLayout(Item, WindowLayout, OBDELIXOlExplorerAllowedDropRegions.BottomTodoBar))
						return true;
					break;

					// VSTA Dockable Panel
				case Extensions.ObdelixItemType.OfficeTaskPane:
					if (CompareExplorerAllowedDropRegionsAndWindowLayout(Item, WindowLayout, OBDELIXOlExplorerAllowedDropRegions.DockBottom))
						return true;
					if (CompareExplorerAllowedDropRegionsAndWindowLayout(Item, WindowLayout, OBDELIXOlExplorerAllowedDropRegions.DockLeft))
						return true;
					if (CompareExplorerAllowedDropRegionsAndWindowLayout(Item, WindowLayout, OBDELIXOlExplorerAllowedDropRegions.DockRight))
						return true;
					if (CompareExplorerAllowedDropRegionsAndWindowLayout(Item, WindowLayout, OBDELIXOlExplorerAllowedDropRegions.DockTop))
						return true;
					break;
			}
			return false;
		}
		internal bool CompareExplorerAllowedDropRegionsAndWindowLayout(OBDELIXOlFormsCollectionItem Item, Extensions.OBDELIXWindowLayout WindowLayout, OBDELIXOlExplorerAllowedDropRegions AllowedDropRegion)
		{
			if ((Item.ExplorerAllowedDropRegions & AllowedDropRegion) == AllowedDropRegion)
			{
				Extensions.OBDELIXWindowLayout RegionWindowLayout = GetExplorerObdelixLayout(AllowedDropRegion);
				if (RegionWindowLayout == WindowLayout)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// This maps an allowed region, and for folder regions the explorer's item type, to the
		/// item type that the region hosts. Any combination not handled here stays OlUnknown, which
		/// the layout check then rejects.
		/// </summary>
		internal Extensions.ObdelixItemType GetExplorerAllowedDropObdelixItemType(OBDELIXOlExplorerAllowedDropRegions AllowedDropRegion,
			OBDELIXOlExplorerItemTypes ExplorerItemType)
		{
			Extensions.ObdelixItemType result = Extensions.ObdelixItemType.OlUnknown;
			switch (AllowedDropRegion)
			{
				case OBDELIXOlExplorerAllowedDropRegions.LeftSubpane:
				case OBDELIXOlExplorerAllowedDropRegions.RightSubpane:
				case OBDELIXOlExplorerAllowedDropRegions.TopSubpane:
				case OBDELIXOlExplorerAllowedDropRegions.BottomSubpane:
				case OBDELIXOlExplorerAllowedDropRegions.FolderView:
					switch (ExplorerItemType)
					{
						case OBDELIXOlExplorerItemTypes.olMailItem:
							result = Extensions.ObdelixItemType.OlMail;
							break;
						case OBDELIXOlExplorerItemTypes.olAppointmentItem:
							result = Extensions.ObdelixItemType.OlAppointment;
							break;
						case OBDELIXOlExplorerItemTypes.olContactItem:
							result = Extensions.ObdelixItemType.OlContact;
							break;
						case OBDELIXOlExplorerItemTypes.olTaskItem:
							result = Extensions.ObdelixItemType.OlTask;
							break;
						case OBDELIXOlExplorerItemTypes.olJournalItem:
							result = Extensions.ObdelixItemType.OlJournal;
							break;
						case OBDELIXOlExplorerItemTypes.olNoteItem:
							result = Extensions.ObdelixItemType.OlNote;
							break;
						// Distribution lists and post items are treated as mail, so forms set up
						// for mail folders also match these folders.
						case OBDELIXOlExplorerItemTypes.olDistributionListItem:
							result = Extensions.ObdelixItemType.OlMail;
							break;
						case OBDELIXOlExplorerItemTypes.olPostItem:
							result = Extensions.ObdelixItemType.OlMail;
							break;
						// An unhandled item type is only logged. The result stays OlUnknown, so
						// the drop is refused rather than raising an error.
						default:
							Log.AddMessage("GetExplorerObdelixItemType: The ExplorerLayout is not found. See ExplorerItemTypes (" + ExplorerItemType.ToString() + ")");
							break;
					}
					break;
				case OBDELIXOlExplorerAllowedDropRegions.BottomNavigationPane:
					// Versions 2000 and 2002 host a folder list, while 2003 and later host the
					// navigation pane. Any version outside both branches leaves the result as
					// OlUnknown.
					if (OutlookVersion == OBDELIXOutlookVersion.v2000 ||
						OutlookVersion == OBDELIXOutlookVersion.v2002)
					{
						result = Extensions.ObdelixItemType.OlFolderList;
					}
					else if (OutlookVersion >= OBDELIXOutlookVersion.v2003)
					{
						result = Extensions.ObdelixItemType.OlNavigationPane;
					}
					break;
				case OBDELIXOlExplorerAllowedDropRegions.BottomTodoBar:
					result = Extensions.ObdelixItemType.OlTodoBar;
					break;
				case OBDELIXOlExplorerAllowedDropRegions.TopReadingPane:
				case OBDELIXOlExplorerAllowedDropRegions.BottomReadingPane:
				case OBDELIXOlExplorerAllowedDropRegions.LeftReadingPane:
				case OBDELIXOlExplorerAllowedDropRegions.RightReadingPane:
				case OBDELIXOlExplorerAllowedDropRegions.ReadingPane:
					result = Extensions.ObdelixItemType.OlReadingPane;
					break;
				case OBDELIXOlExplorerAllowedDropRegions.DockTop:
				case OBDELIXOlExplorerAllowedDropRegions.DockBottom:
				case OBDELIXOlExplorerAllowedDropRegions.DockRight:
				case OBDELIXOlExplorerAllowedDropRegions.DockLeft:
					// All four dock positions share the task-pane item type and are told apart
					// only by layout.
					result = Extensions.ObdelixItemType.OfficeTaskPane; //VSTA Dockable Panel
					break;
			}
			return result;
		}

		internal Extensions.ObdelixItemType GetInspectorAllowedDropObdelixItemType(OBDELIXOlInspectorItemTypes InspectorItemTypes, OBDELIXOlMailPostInspectorType MailPostInspectorType)
		{
			return GetInspectorObdelixItemType(InspectorItemTypes, MailPostInspectorType);
		}

        /// <summary>
        /// This returns the stored application object as it is, with no type conversion.
        /// OutlookAppObj exposes the same object publicly.
        /// </summary>
        internal object OutlookApplication
        {
            get
            {
                return this.vstoOutlookApplicationObject;
            }
        }

        /// <summary>
        /// Shutdown is Fast unless the host's major version is 14 or higher and at least one of the
        /// two registry values equals 1. Either value alone is enough to switch to Slow, and
        /// neither one can switch it back to Fast.
        /// </summary>
        internal OutlookShutdownBehavior OutlookShutdownBehavior
        {
            get
            {
                OutlookShutdownBehavior behavior = OutlookShutdownBehavior.Fast;
                // The major version picks the Office key. For example, a major version of 14 reads
                // Software\Microsoft\Office\14.0\Outlook\Options\Shutdown.
                int MajorHostVersion = Globals.GetMajorHostVersion(this.HostVersion);
                // Below major version 14 no registry value is read, so the result is always Fast.
                if (MajorHostVersion >= (int)OBDELIXHostVersion.v2010)
                {
                    using (Microsoft.Win32.RegistryKey officeKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\" + MajorHostVersion.ToString() + ".0\\Outlook\\Options\\Shutdown", false))
                    {
                        if (officeKey != null)
                        {
                            // The value is unboxed as int, so it is expected to be stored as a
                            // DWORD. A missing value keeps the current behavior.
                            object value = officeKey.GetValue("AddinFastShutdownBehavior");
                            if (value != null)
                            {
                                if ((int)value == 1)
                                {
                                    behavior = OutlookShutdownBehavior.Slow;
                                }
                            }
                        }
                    }



                    // The add-in's own key is read second, under the current user hive. Its
                    // RequireShutdownNotification value of 1 also selects Slow.
                    using (Microsoft.Win32.RegistryKey key = Registry.CurrentUser.OpenSubKey(this.RegistryKey, false))
                    {
                        if (key != null)
                        {
                            object value = key.GetValue("RequireShutdownNotification");
                            if (value != null)
                            {
                                if ((int)value == 1)
                                {
                                    behavior = OutlookShutdownBehavior.Slow;
                                }
                            }
                        }
                    }


                }
                return behavior;
            }
        }

        internal bool IsLockUpdates
        {
            get 
            { 
                return this.isLockUpdates; 
            }
        }

        #endregion Public Members

		#region Private Members

		private void HideAllForms()
		{
			// Forms that are not active are hidden in a first full pass, before any item hides all
			// of its forms in a second pass.
			for (int i = 0; i < this.Items.Count; i++)
			{
				this.Items[i].HideAllNotActiveForms();
			}
			for (int i = 0; i < this.Items.Count; i++)
			{
				this.Items[i].HideAllForms();
			}
		}
		private void DeleteAllForms()
		{
			// Forms are hidden before they are deleted, so no form is deleted while it is still
			// shown.
			this.HideAllForms();
			for (int i = 0; i < this.Items.Count; i++)
			{
				this.Items[i].DeleteAllForms();
			}
		}
		private void DeleteExplorerForms(OBDELIXOlExplorerArguments ExplorerArgs)
		{
			// LogIndent is disposed when the block ends, which closes the indented log section
			// even if deletion throws.
			using (new Extensions.LogIndent("DeleteExplorerForms", true))
			{
				for (int i = 0; i < this.Items.Count; i++)
				{
					this.Items[i].DeleteExplorerForms(ExplorerArgs);
				}
			}
		}

		private void HideInspectorForms(OBDELIXOlInspectorArguments InspectorArgs)
		{
			Log.AddMessage("HideInspectorForms");
			for (int i = 0; i < this.Items.Count; i++)
			{
				this.Items[i].HideInspectorForms(InspectorArgs);
			}
		}

		private void DeleteInspectorForms(OBDELIXOlInspectorArguments InspectorArgs)
		{
			Log.AddMessage("DeleteInspectorForms");
			for (int i = 0; i < this.Items.Count; i++)
			{
				this.Items[i].DeleteInspectorForms(InspectorArgs);
			}
		}

		#endregion Private Members
	}
}
