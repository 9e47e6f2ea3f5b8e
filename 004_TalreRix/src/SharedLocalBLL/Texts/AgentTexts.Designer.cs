namespace TalreRix.SharedLocalBLL.Texts {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class AgentTexts {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public AgentTexts() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TalreRix.SharedLocalBLL.Texts.AgentTexts", typeof(AgentTexts).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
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
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Argument is missing.
        /// </summary>
        public static string NoArgsInCommandLine {
            get {
                return ResourceManager.GetString("NoArgsInCommandLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на The first argument must be a mode: -ztest, -zft, -zftf, -zincr, -zdiff, -zfull or -zlog.
        /// </summary>
        public static string IncorrectFirstArgument {
            get {
                return ResourceManager.GetString("IncorrectFirstArgument", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на The first argument must be a mode: -ztest, -zft, -zftf, -zincr, -zdiff, -zfull or -zlog, you specified {0}.
        /// </summary>
        public static string NotEnoughCommands_Format(object arg0) {
            return string.Format(ResourceManager.GetString("NotEnoughCommands", resourceCulture), arg0);
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на No storage directory found at:'{0}'.
        /// </summary>
        public static string IncorrectStoragePath_Format(object arg0) {
            return string.Format(ResourceManager.GetString("IncorrectStoragePath", resourceCulture), arg0);
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на If the password is specified, you need to specify the login.
        /// </summary>
        public static string CantSpecifyPasswordWithoutLogin {
            get {
                return ResourceManager.GetString("CantSpecifyPasswordWithoutLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Database doesn't specified.
        /// </summary>
        public static string DontSpecifiedDB {
            get {
                return ResourceManager.GetString("DontSpecifiedDB", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Revision number doesn't specified.
        /// </summary>
        public static string RevisionNumnerDoesNotSpecified {
            get {
                return ResourceManager.GetString("RevisionNumnerDoesNotSpecified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Warning: value '{0}' for parameter {1} not used.
        /// </summary>
        public static string ExcessParameterWarning_Format(object arg0, object arg1) {
            return string.Format(ResourceManager.GetString("ExcessParameterWarning", resourceCulture), arg0, arg1);
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Unknown parameter/value pair: '{0}'.
        /// </summary>
        public static string UnknownParameter_Format(object arg0) {
            return string.Format(ResourceManager.GetString("UnknownParameter", resourceCulture), arg0);
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Unable to restore backup in different existing database '{0}'.
        /// </summary>
        public static string RestoreDbInDifferentExistingDb_Format(object arg0) {
            return string.Format(ResourceManager.GetString("RestoreDbInDifferentExistingDb", resourceCulture), arg0);
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на You have to specify the path to the directory with the backup files.
        /// </summary>
        public static string BackupPathDoesNotSpecified {
            get {
                return ResourceManager.GetString("BackupPathDoesNotSpecified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на No backup directory found at:'{0}'.
        /// </summary>
        public static string IncorrectBackupFilePath_Format(object arg0) {
            return string.Format(ResourceManager.GetString("IncorrectBackupFilePath", resourceCulture), arg0);
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на The database {0} does not exist.
        /// </summary>
        public static string DatabaseNotExist_Format(object arg0) {
            return string.Format(ResourceManager.GetString("DatabaseNotExist", resourceCulture), arg0);
        }
    }
}
