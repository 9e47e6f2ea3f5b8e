/*
 * Exposes one LocalRevisionInfo as a read-only set of properties for a property grid, grouped into
 * Backup, Backup File and Cloud Storage categories. Most getters format fields of the revision.
 * The file getters query the file system on every read, and TotalBackupCount opens the backup file
 * with DbViewer to count its revisions. EnumTypeConverter shows enum values as their Description
 * text and parses that text back. DynamicPropertyFilterAttribute records another property's name
 * and the value it must have; the cloud status and date properties are tagged with UploadToCloud =
 * "Yes".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using TalreRix.SharedLocalBLL.DAL;
using System.IO;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.SharedLocalBLL;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.GuiTool.Utils
{
    //property descriptor for revisions
    class RevisionProperties : FilterablePropertyBase
    {
        /// <summary>
        /// Each getter reads this object at call time, so the grid shows the revision's values as
        /// they are when the grid reads them.
        /// </summary>
        LocalRevisionInfo _Revision;

        public RevisionProperties(LocalRevisionInfo revision)
        {
            _Revision = revision;
        }

        [Description(""),
        DisplayName("Database"),
        Category("Backup")]
        public String Database { get { return _Revision.Database; } }
        
        [DisplayName("Server"),
        Category("Backup")]
        public String Server 
        { 
            get
            {
                // A display name is preferred; a null or empty one falls back to the raw Instance
                // value.
                if (!String.IsNullOrEmpty(_Revision.InstanceDisplayName))
                    return _Revision.InstanceDisplayName;
                else
                    return _Revision.Instance;
            }
        }

        [Category("Backup"),
        DisplayName("Backup Type")]
        public String BackupType { get { return "Full"; } }

        [Category("Backup"),
        DisplayName("Backup Date"),
        Description("")]
        public DateTime BackupDate { get { return _Revision.StartCreateTS.Local; } }

        [Category("Backup"),
        DisplayName("Backup Size")]
        public String BackupSize { get { return DataFormater.GetFormatSize(_Revision.BackupSize); } }

        [Category("Backup"),
        DisplayName("Backup On Disk"),
        Description("")]
        public String OnDiskSize { get { return DataFormater.GetFormatSize(_Revision.RevisionSize); } }

        [Category("Backup File"),
        DisplayName("File"),
        Description("")]
        public String FileName { get { return _Revision.FileName; } }

        [Category("Backup File"),
        DisplayName("File Size"),
        Description("")]
        public String FileSize 
        {
            get
            {
                // A missing file reports a formatted size of 0 instead of letting FileInfo.Length
                // throw.
                if (!File.Exists(_Revision.FileName))
                    return DataFormater.GetFormatSize(0);

                long size = (new FileInfo(_Revision.FileName)).Length;

                return DataFormater.GetFormatSize(size);
            }
        }

        [Category("Backup File"),
        DisplayName("Verified"),
        Description("")]
        public String Verified 
        {
            get 
            {
                // Only the Ok and Corrupted statuses count as checked, and among those a
                // ChecksumEnc of -1 maps to "Fail". Every other status reads as "Pending".
                if (_Revision.ValidationStatus == ValidationStatus.Ok || _Revision.ValidationStatus == ValidationStatus.Corrupted)
                {
                    if (_Revision.ChecksumEnc == -1L)
                        return "Fail";
                    else
                        return "Success";
                }
                else
                    return "Pending";                
            }
        }

        [Category("Backup File"),
        DisplayName("Creation Date"),
        Description("")]
        public DateTime CreationDate
        {
            get 
            {
                // A missing file yields DateTime.MinValue, not an exception.
                if (!File.Exists(_Revision.FileName))
                    return DateTime.MinValue;

                FileInfo fi = new FileInfo(_Revision.FileName);

                return fi.CreationTime;
            }
        }

        [Category("Backup File"),
        DisplayName("Total Backup Count"),
        Description("")]
        public int TotalBackupCount 
        {
            get 
            {
                if (!File.Exists(_Revision.FileName))
                    return 0;

                // The error manager is built with an empty listener array.
                SpyErrorManager spyErrorListener = new SpyErrorManager(new IErrorListener[0]);

                // The file is opened on every read of this property, and the using block disposes
                // the viewer even if GetRevisions throws.
                using (DbViewer dbViewer = new DbViewer(_Revision.FileName, spyErrorListener))
                {
                    List<Revision> revisions = dbViewer.GetRevisions();

                    return revisions.Count;
                }
            }
        }

        [Category("Cloud Storage"),
        DisplayName("Upload To Cloud"),
        Description("")]
        public String UploadToCloud
        {
            get
            {
                // Returns text rather than a bool because the dynamic filters on the properties
                // below compare against the string "Yes".
                if (!_Revision.HasRev2Loc)
                    return "No";
                else
                    return "Yes";
            }
        }

        /// <summary>
        /// Visible only when UploadToCloud equals "Yes"; the value is displayed through
        /// EnumTypeConverter.
        /// </summary>
        [Category("Cloud Storage"),
        DisplayName("Status"),
        Description(""),
        TypeConverter(typeof(EnumTypeConverter)),
        DynamicPropertyFilter("UploadToCloud", "Yes")]
        public UploadStatus UploadingStatus
        {
            get { return _Revision.UploadStatus; }
        }

        [Category("Cloud Storage"),
        DisplayName("Date uploaded"),
        Description(""),
        DynamicPropertyFilter("UploadToCloud", "Yes")]
        public String UploadingDate
        {
            get
            {
                // Only the date parts are compared, so any timestamp on the first day of
                // DateTime.MinValue counts as never uploaded and gives "N/A".
                if (_Revision.FinishUploadTS.Local.Date == DateTime.MinValue.Date)
                    return "N/A";
                else
                    return _Revision.FinishUploadTS.Local.ToString();
            }
        }
    }

    /// <summary>
    /// Maps enum members to and from the text of their DescriptionAttribute and uses the member
    /// name when no description is present.
    /// </summary>
    class EnumTypeConverter : EnumConverter
    {
        private Type _enumType;

        public EnumTypeConverter(Type type) : base(type)
        {
            _enumType = type;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
        {
            return destType == typeof(string);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
        {
            // The value must be a defined member, because the field is looked up by the name
            // Enum.GetName returns.
            System.Reflection.FieldInfo fi = _enumType.GetField(Enum.GetName(_enumType, value));
            DescriptionAttribute dna =
                (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));

            if (dna != null)
                return dna.Description;
            else
                return value.ToString();
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType)
        {
            return (srcType == typeof(string));
        }

        public override object ConvertFrom(ITypeDescriptorContext context,
            System.Globalization.CultureInfo culture, object value)
        {
            // The first field whose Description equals the text wins. Example: a member whose
            // Description is "Done" parses from "Done".
            foreach (System.Reflection.FieldInfo fi in _enumType.GetFields())
            {
                DescriptionAttribute dna =
                    (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));

                if ((dna != null) && ((string)value == dna.Description))
                    return Enum.Parse(_enumType, fi.Name);
            }

            // The fallback accepts plain member names, and Enum.Parse throws for text that matches
            // neither a description nor a name.
            return Enum.Parse(_enumType, (string)value);
        }
    }

    /// <summary>
    /// Holds the name of another property and the string value that property must have for the
    /// tagged property to be shown.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    class DynamicPropertyFilterAttribute : Attribute
    {
        string _propertyName;
        string _showOn;

        public string PropertyName { get { return _propertyName; } }
        public string ShowOn { get { return _showOn; } }

        public DynamicPropertyFilterAttribute(string propertyName, string value)
        {
            _propertyName = propertyName;
            _showOn = value;
        }
    }
}
