namespace NorreVo.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("NorreVo.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string AppName
        {
            get
            {
                return ResourceManager.GetString("AppName", resourceCulture);
            }
        }

        internal static string BrokenFile
        {
            get
            {
                return ResourceManager.GetString("BrokenFile", resourceCulture);
            }
        }

        internal static string CommandError
        {
            get
            {
                return ResourceManager.GetString("CommandError", resourceCulture);
            }
        }

        internal static string Connecting
        {
            get
            {
                return ResourceManager.GetString("Connecting", resourceCulture);
            }
        }

        internal static string ErrorOccurred
        {
            get
            {
                return ResourceManager.GetString("ErrorOccurred", resourceCulture);
            }
        }

        internal static string ErrorTitle
        {
            get
            {
                return ResourceManager.GetString("ErrorTitle", resourceCulture);
            }
        }

        internal static string ExpirationDays
        {
            get
            {
                return ResourceManager.GetString("ExpirationDays", resourceCulture);
            }
        }

        internal static string ExpirationOver
        {
            get
            {
                return ResourceManager.GetString("ExpirationOver", resourceCulture);
            }
        }

        internal static string FatalError
        {
            get
            {
                return ResourceManager.GetString("FatalError", resourceCulture);
            }
        }

        internal static string FileNotFound
        {
            get
            {
                return ResourceManager.GetString("FileNotFound", resourceCulture);
            }
        }

        internal static string FileReadError
        {
            get
            {
                return ResourceManager.GetString("FileReadError", resourceCulture);
            }
        }

        internal static string Folder
        {
            get
            {
                return ResourceManager.GetString("Folder", resourceCulture);
            }
        }

        internal static string Initializing
        {
            get
            {
                return ResourceManager.GetString("Initializing", resourceCulture);
            }
        }

        internal static string InvalidShelf
        {
            get
            {
                return ResourceManager.GetString("InvalidShelf", resourceCulture);
            }
        }

        internal static string MultiLaunching
        {
            get
            {
                return ResourceManager.GetString("MultiLaunching", resourceCulture);
            }
        }

        internal static string NewItem
        {
            get
            {
                return ResourceManager.GetString("NewItem", resourceCulture);
            }
        }

        internal static string NoVaildFiles
        {
            get
            {
                return ResourceManager.GetString("NoVaildFiles", resourceCulture);
            }
        }

        internal static string NoVaildFilesInArchive
        {
            get
            {
                return ResourceManager.GetString("NoVaildFilesInArchive", resourceCulture);
            }
        }

        internal static string NoValidPages
        {
            get
            {
                return ResourceManager.GetString("NoValidPages", resourceCulture);
            }
        }

        internal static string PV_Binding_Left
        {
            get
            {
                return ResourceManager.GetString("PV_Binding_Left", resourceCulture);
            }
        }

        internal static string PV_Binding_Right
        {
            get
            {
                return ResourceManager.GetString("PV_Binding_Right", resourceCulture);
            }
        }

        internal static string PV_Label_None
        {
            get
            {
                return ResourceManager.GetString("PV_Label_None", resourceCulture);
            }
        }

        internal static string PV_LastPageNote
        {
            get
            {
                return ResourceManager.GetString("PV_LastPageNote", resourceCulture);
            }
        }

        internal static string PV_OpenNextBook
        {
            get
            {
                return ResourceManager.GetString("PV_OpenNextBook", resourceCulture);
            }
        }

        internal static string PV_OpenPrevBook
        {
            get
            {
                return ResourceManager.GetString("PV_OpenPrevBook", resourceCulture);
            }
        }

        internal static string PV_Rating0
        {
            get
            {
                return ResourceManager.GetString("PV_Rating0", resourceCulture);
            }
        }

        internal static string PV_Rating1
        {
            get
            {
                return ResourceManager.GetString("PV_Rating1", resourceCulture);
            }
        }

        internal static string PV_Rating2
        {
            get
            {
                return ResourceManager.GetString("PV_Rating2", resourceCulture);
            }
        }

        internal static string PV_Rating3
        {
            get
            {
                return ResourceManager.GetString("PV_Rating3", resourceCulture);
            }
        }

        internal static string PV_Rating4
        {
            get
            {
                return ResourceManager.GetString("PV_Rating4", resourceCulture);
            }
        }

        internal static string PV_Rating5
        {
            get
            {
                return ResourceManager.GetString("PV_Rating5", resourceCulture);
            }
        }

        internal static string PV_Shader_DropOutInk
        {
            get
            {
                return ResourceManager.GetString("PV_Shader_DropOutInk", resourceCulture);
            }
        }

        internal static string PV_Shader_None
        {
            get
            {
                return ResourceManager.GetString("PV_Shader_None", resourceCulture);
            }
        }

        internal static string PV_Shader_PseudoColor
        {
            get
            {
                return ResourceManager.GetString("PV_Shader_PseudoColor", resourceCulture);
            }
        }

        internal static string PV_Shader_UnsharpMask
        {
            get
            {
                return ResourceManager.GetString("PV_Shader_UnsharpMask", resourceCulture);
            }
        }

        internal static string PV_Shader_Vivid
        {
            get
            {
                return ResourceManager.GetString("PV_Shader_Vivid", resourceCulture);
            }
        }

        internal static string PV_TopPageNote
        {
            get
            {
                return ResourceManager.GetString("PV_TopPageNote", resourceCulture);
            }
        }

        internal static string Shelves
        {
            get
            {
                return ResourceManager.GetString("Shelves", resourceCulture);
            }
        }

        internal static string StateFinish
        {
            get
            {
                return ResourceManager.GetString("StateFinish", resourceCulture);
            }
        }

        internal static string StateNA
        {
            get
            {
                return ResourceManager.GetString("StateNA", resourceCulture);
            }
        }

        internal static string StateReading
        {
            get
            {
                return ResourceManager.GetString("StateReading", resourceCulture);
            }
        }

        internal static string StateUnread
        {
            get
            {
                return ResourceManager.GetString("StateUnread", resourceCulture);
            }
        }

        internal static string UncompressError
        {
            get
            {
                return ResourceManager.GetString("UncompressError", resourceCulture);
            }
        }

        internal static string UnknownErrorA
        {
            get
            {
                return ResourceManager.GetString("UnknownErrorA", resourceCulture);
            }
        }

        internal static string UnknownErrorB
        {
            get
            {
                return ResourceManager.GetString("UnknownErrorB", resourceCulture);
            }
        }

        internal static string UnknownErrorC
        {
            get
            {
                return ResourceManager.GetString("UnknownErrorC", resourceCulture);
            }
        }

        internal static string UpdateDate
        {
            get
            {
                return ResourceManager.GetString("UpdateDate", resourceCulture);
            }
        }

        internal static string Version
        {
            get
            {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
    }
}
