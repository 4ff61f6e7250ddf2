/*
 * Each property opens the Mail options key under HKEY_CURRENT_USER for the Office version given to
 * the constructor, reads the current value, and closes the key in a finally block, so no key stays
 * open between calls. EditorPreference packs two numbers into one value: the editor in the low 16
 * bits and the message format in the high 16 bits. ParseEditorPreference and
 * CombineEditorPreference split and rejoin them, so each setter changes one half and carries the
 * other over. A missing key is logged as a warning; getters then return false or Unknown, and
 * setters write nothing.
 */
using System;
using Microsoft.Win32;

namespace FenveRa
{
    /// <summary>
    /// Reads and changes the mail editor and message format options of Outlook.
    /// </summary>
    internal class OutlookMailOptions
    {
        const string EditorPreferenceValue = "EditorPreference";
        const string UseWordMailValue = "UseWordMail";

        string _versionSubKey = String.Empty;

        /// <summary>
        /// The version text becomes part of the key path; for example, "16.0" gives
        /// Software\Microsoft\Office\16.0\Outlook\Options\Mail.
        /// </summary>
        public OutlookMailOptions(string versionSubkey)
        {
            _versionSubKey = versionSubkey;
        }

        /// <summary>
        /// A missing key anywhere on the path comes back as null.
        /// </summary>
        RegistryKey GetOutlookMailOptionsKey(bool writable)
        {
            return Registry.CurrentUser
                .OpenSubKey(@"Software\Microsoft\Office\" + _versionSubKey + @"\Outlook\Options\Mail", writable);
        }

        void ParseEditorPreference(int editorPreference, out int editor, out int format)
        {
            // Shifting left and then arithmetically right by 16 keeps the low 16 bits with their
            // sign, while the plain right shift keeps the high half. Example: 0x00020001 gives
            // editor 1 and format 2.
            editor = (editorPreference << 16) >> 16;
            format = editorPreference >> 16;
        }

        int CombineEditorPreference(int editor, int format)
        {
            // Rejoins the two halves for non-negative values: editor 1 and format 2 give
            // 0x00020001.
            return (format << 16 | editor);
        }

        public bool UseWordToEditEmailMessages
        {
            get 
            {
                RegistryKey outlookMailOptionsKey = GetOutlookMailOptionsKey(false);
                
                if (outlookMailOptionsKey != null)
                {
                    try
                    {
                        // A missing EditorPreference value comes back from GetValue as null, which
                        // Convert.ToInt32 turns into 0, so the editor reads as 0 and the getter
                        // returns false.
                        Int32 editorPreference = Convert.ToInt32(outlookMailOptionsKey.GetValue(EditorPreferenceValue));
                        Int32 editor;
                        Int32 format;

                        ParseEditorPreference(editorPreference, out editor, out format);

                        return (editor == 1); // Word editor
                    }
                    catch (Exception exc)
                    {
                        Log.AddException(exc.Message, "OutlookMailOptions.GetUseWordToEditEmailMessages: " + Environment.NewLine + exc.StackTrace);
                        return false;
                    }
                    finally
                    {
                        outlookMailOptionsKey.Close();
                    }
                }
                else
                {
                    Log.AddWarning("OutlookMailOptions.GetUseWordToEditEmailMessages: outlookMailOptionsKey is null");
                    return false;
                }
            }
            // The setter has no catch, so a failing read or write reaches the caller after the
            // finally block has closed the key.
            set 
            {
                RegistryKey outlookMailOptionsKey = GetOutlookMailOptionsKey(true);

                if (outlookMailOptionsKey != null)
                {
                    try
                    {
                        // The current value is read first so the format half can be carried over
                        // unchanged.
                        Int32 editorPreference = Convert.ToInt32(outlookMailOptionsKey.GetValue(EditorPreferenceValue));
                        Int32 editor;
                        Int32 format;

                        ParseEditorPreference(editorPreference, out editor, out format);

                        if (value)
                        {
                            // Writing an Int32 stores the value as a registry DWORD.
                            outlookMailOptionsKey.SetValue(EditorPreferenceValue, CombineEditorPreference(1, format)); // Word editor
                        }
                        else
                        {
                            outlookMailOptionsKey.SetValue(EditorPreferenceValue, CombineEditorPreference(0, format)); // Outlook editor
                        }
                    }
                    finally
                    {
                        outlookMailOptionsKey.Close();
                    }
                }
                else
                {
                    Log.AddWarning("OutlookMailOptions.SetUseWordToEditEmailMessages: outlookMailOptionsKey is null");
                }
            }
        }

        public bool UseWordToReadRichTextEmailMessages
        {
            get 
            {
                // A missing Mail key is logged and read as false, as in the other properties.
                RegistryKey outlookMailOptionsKey = GetOutlookMailOptionsKey(false);
                if (outlookMailOptionsKey == null)
                {
                    Log.AddWarning("OutlookMailOptions.GetUseWordToReadRichTextEmailMessages: outlookMailOptionsKey is null");
                    return false;
                }

                try
                {
                    // Only an exact 1 counts as true; a missing value reads as 0. This getter has
                    // no catch, so a value that Convert cannot turn into an int throws to the
                    // caller.
                    Int32 useWordMail = Convert.ToInt32(outlookMailOptionsKey.GetValue(UseWordMailValue));

                    return useWordMail == 1;
                }
                finally
                {
                    outlookMailOptionsKey.Close();
                }
            }
            set 
            {
                RegistryKey outlookMailOptionsKey = GetOutlookMailOptionsKey(true);
                if (outlookMailOptionsKey == null)
                {
                    Log.AddWarning("OutlookMailOptions.SetUseWordToReadRichTextEmailMessages: outlookMailOptionsKey is null");
                    return;
                }

                try
                {
                    Int32 useWordMail = Convert.ToInt32(outlookMailOptionsKey.GetValue(UseWordMailValue));

                    if (value)
                    {
                        // Writes 1 or 0 directly; no other value in the key changes.
                        outlookMailOptionsKey.SetValue(UseWordMailValue, 1);
                    }
                    else
                    {
                        outlookMailOptionsKey.SetValue(UseWordMailValue, 0);
                    }
                }
                finally
                {
                    outlookMailOptionsKey.Close();
                }
            }
        }

        /// <summary>
        /// Numbers held in the high half of EditorPreference. Unknown is what the getter returns
        /// when the key is missing or the read fails.
        /// </summary>
        public enum MessageFormat : int
        {
            Unknown = -1,
            PlainText = 1,
            HTML = 2,
            RichText = 3
        }

        public MessageFormat ComposeInTheMessageFormat
        {
            get
            {
                RegistryKey outlookMailOptionsKey = GetOutlookMailOptionsKey(false);

                if (outlookMailOptionsKey != null)
                {
                    try
                    {
                        Int32 editorPreference = Convert.ToInt32(outlookMailOptionsKey.GetValue(EditorPreferenceValue));
                        Int32 editor;
                        Int32 format;

                        ParseEditorPreference(editorPreference, out editor, out format);

                        // The high half is cast without a range check, so a missing value gives 0,
                        // and any number outside 1–3 comes back as an enum value with no name.
                        return (MessageFormat)format;
                    }
                    catch (Exception exc)
                    {
                        Log.AddException(exc.Message, "OutlookMailOptions.GetComposeInTheMessageFormat: " + Environment.NewLine + exc.StackTrace);
                        return MessageFormat.Unknown;
                    }
                    finally
                    {
                        outlookMailOptionsKey.Close();
                    }
                }
                else
                {
                    Log.AddWarning("OutlookMailOptions.GetComposeInTheMessageFormat: outlookMailOptionsKey is null");
                    return MessageFormat.Unknown;
                }
            }
            set
            {
                RegistryKey outlookMailOptionsKey = GetOutlookMailOptionsKey(true);

                if (outlookMailOptionsKey != null)
                {
                    try
                    {
                        // The value is read again here so the editor half survives; read and write
                        // failures propagate, since only a finally block follows.
                        Int32 editorPreference = Convert.ToInt32(outlookMailOptionsKey.GetValue(EditorPreferenceValue));
                        Int32 editor;
                        Int32 format;

                        ParseEditorPreference(editorPreference, out editor, out format);

                        // The stored editor is kept, so only the format half changes.
                        outlookMailOptionsKey.SetValue(EditorPreferenceValue, CombineEditorPreference(editor, (int)value));
                    }
                    finally
                    {
                        outlookMailOptionsKey.Close();
                    }
                }
                else
                {
                    Log.AddWarning("OutlookMailOptions.SetComposeInTheMessageFormat: outlookMailOptionsKey is null");
                }
            }
        }
    }
}
