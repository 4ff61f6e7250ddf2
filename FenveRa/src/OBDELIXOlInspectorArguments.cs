using System;
using FenveRa.Extensions;
using System.Reflection;
using System.Runtime.InteropServices;

namespace FenveRa
{
    /// <summary>
    /// Snapshot of one inspector window taken when an event fires: window handle, the kind of the
    /// open item, its editor and the region service form. Holds its own COM references to the
    /// inspector and item, and Dispose releases them.
    /// </summary>
    internal class OBDELIXOlInspectorArguments : IDisposable
    {
        private FenveRaManager formsManager;
        private object inspectorObj;
        private object itemObj;
        private System.IntPtr inspectorWindowHandle = IntPtr.Zero;
        private System.IntPtr _windowHandle = IntPtr.Zero;
        private OBDELIXOlCodeContext codeContext;
        private int itemClass;
        private OBDELIXOlInspectorItemTypes inspectorItemTypes = OBDELIXOlInspectorItemTypes.olUnknown;
        public OBDELIXOlMailPostInspectorType MailPostInspectorType = OBDELIXOlMailPostInspectorType.Standard;
        public OBDELIXForm InspectorRegionServiceForm;

        /// <summary>
        /// ItemObj may be null; the inspector's current item is read then. The item's class gives
        /// the item types, and a mail or post item in a Word editor makes a Word mail inspector.
        /// </summary>
        public OBDELIXOlInspectorArguments(FenveRaManager FormsManager, object InspectorObj, object ItemObj, System.IntPtr InspectorWindowHandle, OBDELIXOlCodeContext CodeContext)
        {
            Log.AddMessage("OBDELIXOlInspectorArguments " + CodeContext.ToString());
            formsManager = FormsManager;
            codeContext = CodeContext;
            inspectorWindowHandle = InspectorWindowHandle;
            if (InspectorObj != null)
            {
                inspectorObj = OutlookUtils.NewRefObj(InspectorObj);
                try
                {
                    itemObj = ItemObj != null ? OutlookUtils.NewRefObj(ItemObj) : OutlookUtils.GetInspectorCurrentItem(inspectorObj);
                    if (itemObj != null)
                    {
                        itemClass = Convert.ToInt32(itemObj.GetType().InvokeMember("Class", BindingFlags.GetProperty, null, itemObj, null));
                        inspectorItemTypes = Globals.ConvertItemClassToOlInspectorItemTypes(itemClass);
                    }
                    if (IsMailPost && OutlookUtils.IsWordMailInspector(inspectorObj))
                    {
                        MailPostInspectorType = OBDELIXOlMailPostInspectorType.WordEditor;
                    }
                }
                catch (Exception e)
                {
                    Log.AddException(e.Message, "OBDELIXOlInspectorArguments: ");
                }
            }
            InitializeServiceForm(FormsManager, InspectorWindowHandle);
        }

        private void InitializeServiceForm(FenveRaManager FormsManager, System.IntPtr InspectorWindowHandle)
        {
            if (FormsManager.inspectorsEvents == null)
                return;
            for (int i = 0; i < FormsManager.inspectorsEvents.InspectorList.Count; i++)
            {
                OlInspectorEvents_BaseLogic inspectorLogic = FormsManager.inspectorsEvents.InspectorList[i] as OlInspectorEvents_BaseLogic;
                if (inspectorLogic.InspectorWindowHandle == InspectorWindowHandle)
                {
                    InspectorRegionServiceForm = inspectorLogic.InspectorRegionServiceForm;
                }
            }
        }

        public OBDELIXForm GetServiceForm(OBDELIXOlInspectorLayout InspectorLayout)
        {
            switch (InspectorLayout)
            {
                case OBDELIXOlInspectorLayout.InspectorRegion:
                case OBDELIXOlInspectorLayout.CompleteReplacement:
                    return InspectorRegionServiceForm;
                default:
                    return null;
            }
        }

        public object InspectorObj
        {
            get { return inspectorObj; }
        }

        public System.IntPtr InspectorWindowHandle
        {
            get { return inspectorWindowHandle; }
        }

        public System.IntPtr WindowHandle
        {
            get { return _windowHandle; }
            set { _windowHandle = value; }
        }

        public OBDELIXOlInspectorItemTypes InspectorItemTypes
        {
            get { return inspectorItemTypes; }
        }

        public string InspectorItemTypeCaption
        {
            get { return Globals.ConvertItemClassToString(itemClass); }
        }

        public bool IsMailPost
        {
            get { return inspectorItemTypes == OBDELIXOlInspectorItemTypes.olMail || inspectorItemTypes == OBDELIXOlInspectorItemTypes.olPost; }
        }

        public bool IsWordMailInspector
        {
            get { return MailPostInspectorType == OBDELIXOlMailPostInspectorType.WordEditor; }
        }

        public bool ChangingInspectorWindowHandle
        {
            get { return codeContext == OBDELIXOlCodeContext.ChangingInspectorWindowHandle; }
        }

        public ObdelixItemType ContextInspectorObdelixItemType
        {
            get { return formsManager.GetInspectorObdelixItemType(inspectorItemTypes, MailPostInspectorType); }
        }

        public void Dispose()
        {
            InspectorRegionServiceForm = null;
            if (itemObj != null)
            {
                Marshal.ReleaseComObject(itemObj);
                itemObj = null;
            }
            if (inspectorObj != null)
            {
                Marshal.ReleaseComObject(inspectorObj);
                inspectorObj = null;
            }
        }
    }
}
