namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class WizardTexts {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal WizardTexts() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Resources.WizardTexts", typeof(WizardTexts).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Button_Cancel {
            get {
                return ResourceManager.GetString("Button_Cancel", resourceCulture);
            }
        }
        
        public static string Button_NewProject_Create {
            get {
                return ResourceManager.GetString("Button_NewProject_Create", resourceCulture);
            }
        }
        
        public static string Button_NewProject_Login {
            get {
                return ResourceManager.GetString("Button_NewProject_Login", resourceCulture);
            }
        }
        
        public static string Button_NewProject_PurchaseLicense {
            get {
                return ResourceManager.GetString("Button_NewProject_PurchaseLicense", resourceCulture);
            }
        }
        
        public static string Button_OK {
            get {
                return ResourceManager.GetString("Button_OK", resourceCulture);
            }
        }
        
        public static string Label_ClassName {
            get {
                return ResourceManager.GetString("Label_ClassName", resourceCulture);
            }
        }
        
        public static string Label_FileName {
            get {
                return ResourceManager.GetString("Label_FileName", resourceCulture);
            }
        }
        
        public static string Label_Location {
            get {
                return ResourceManager.GetString("Label_Location", resourceCulture);
            }
        }
        
        public static string Label_NewControl_CodeBehind {
            get {
                return ResourceManager.GetString("Label_NewControl_CodeBehind", resourceCulture);
            }
        }
        
        public static string Label_NewPage_CreateViewModel {
            get {
                return ResourceManager.GetString("Label_NewPage_CreateViewModel", resourceCulture);
            }
        }
        
        public static string Label_NewPage_EmbedInMaster {
            get {
                return ResourceManager.GetString("Label_NewPage_EmbedInMaster", resourceCulture);
            }
        }
        
        public static string Label_NewPage_MasterPageFile {
            get {
                return ResourceManager.GetString("Label_NewPage_MasterPageFile", resourceCulture);
            }
        }
        
        public static string Label_NewProject_AddBootstrap {
            get {
                return ResourceManager.GetString("Label_NewProject_AddBootstrap", resourceCulture);
            }
        }
        
        public static string Label_NewProject_AddBootstrap4 {
            get {
                return ResourceManager.GetString("Label_NewProject_AddBootstrap4", resourceCulture);
            }
        }
        
        public static string Label_NewProject_AddBootstrap5 {
            get {
                return ResourceManager.GetString("Label_NewProject_AddBootstrap5", resourceCulture);
            }
        }
        
        public static string Label_NewProject_AddJQuery {
            get {
                return ResourceManager.GetString("Label_NewProject_AddJQuery", resourceCulture);
            }
        }
        
        public static string Label_NewProject_AzureAdAuthentication {
            get {
                return ResourceManager.GetString("Label_NewProject_AzureAdAuthentication", resourceCulture);
            }
        }
        
        public static string Label_NewProject_Bootstrap {
            get {
                return ResourceManager.GetString("Label_NewProject_Bootstrap", resourceCulture);
            }
        }
        
        public static string Label_NewProject_Bootstrap4 {
            get {
                return ResourceManager.GetString("Label_NewProject_Bootstrap4", resourceCulture);
            }
        }
        
        public static string Label_NewProject_Bootstrap5 {
            get {
                return ResourceManager.GetString("Label_NewProject_Bootstrap5", resourceCulture);
            }
        }
        
        public static string Label_NewProject_AddTailwind {
            get {
                return ResourceManager.GetString("Label_NewProject_AddTailwind", resourceCulture);
            }
        }
        
        public static string Label_NewProject_TailwindUi {
            get {
                return ResourceManager.GetString("Label_NewProject_TailwindUi", resourceCulture);
            }
        }
        
        public static string Label_Newproject_BusinessPack {
            get {
                return ResourceManager.GetString("Label_Newproject_BusinessPack", resourceCulture);
            }
        }
        
        public static string Label_NewProject_CookieAuthentication {
            get {
                return ResourceManager.GetString("Label_NewProject_CookieAuthentication", resourceCulture);
            }
        }
        
        public static string Label_NewProject_Customize {
            get {
                return ResourceManager.GetString("Label_NewProject_Customize", resourceCulture);
            }
        }
        
        public static string Label_NewProject_NoAuthentication {
            get {
                return ResourceManager.GetString("Label_NewProject_NoAuthentication", resourceCulture);
            }
        }
        
        public static string Label_NewProject_SampleAuthentication {
            get {
                return ResourceManager.GetString("Label_NewProject_SampleAuthentication", resourceCulture);
            }
        }
        
        public static string Label_NewProject_SampleCrud {
            get {
                return ResourceManager.GetString("Label_NewProject_SampleCrud", resourceCulture);
            }
        }
        
        public static string Title_NewControl {
            get {
                return ResourceManager.GetString("Title_NewControl", resourceCulture);
            }
        }
        
        public static string Title_NewPage {
            get {
                return ResourceManager.GetString("Title_NewPage", resourceCulture);
            }
        }
        
        public static string Title_NewProject {
            get {
                return ResourceManager.GetString("Title_NewProject", resourceCulture);
            }
        }
        
        public static string Title_NewProject_Extensions {
            get {
                return ResourceManager.GetString("Title_NewProject_Extensions", resourceCulture);
            }
        }
        
        public static string Title_NewProject_Identity {
            get {
                return ResourceManager.GetString("Title_NewProject_Identity", resourceCulture);
            }
        }
        
        public static string Title_NewProject_Resources {
            get {
                return ResourceManager.GetString("Title_NewProject_Resources", resourceCulture);
            }
        }
        
        public static string Title_NewProject_Samples {
            get {
                return ResourceManager.GetString("Title_NewProject_Samples", resourceCulture);
            }
        }
        
        public static string Tooltip_NewProject_Extensions {
            get {
                return ResourceManager.GetString("Tooltip_NewProject_Extensions", resourceCulture);
            }
        }
        
        public static string Tooltip_NewProject_Identity {
            get {
                return ResourceManager.GetString("Tooltip_NewProject_Identity", resourceCulture);
            }
        }
        
        public static string Tooltip_NewProject_Resources {
            get {
                return ResourceManager.GetString("Tooltip_NewProject_Resources", resourceCulture);
            }
        }
        
        public static string Tooltip_NewProject_Samples {
            get {
                return ResourceManager.GetString("Tooltip_NewProject_Samples", resourceCulture);
            }
        }
    }
}
