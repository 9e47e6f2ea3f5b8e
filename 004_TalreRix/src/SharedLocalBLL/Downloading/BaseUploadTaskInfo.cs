/*
 * Holds the per-location upload settings of a backup schedule, such as group, location, status,
 * retention count, expiration period and the on-the-fly encryption passphrase, and moves them in
 * and out of an XML string. The static factories pick the concrete subclass from the storage type.
 * CreateData rebuilds a task from a stored schedule record and then overwrites its identity
 * fields, CreateDataForBackupWizard starts a disabled task with the default expiration, and
 * CreateDataFromXml only parses. GetInfo packs the object back into a record, with the settings
 * carried in XmlParameters. The parsing helpers swallow XML errors and fall back to defaults
 * rather than throwing.
 */
using System;
using System.IO;
using System.Xml;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Workers;
using System.Text;
using TalreRix.SharedLocalBLL.Crypting;

namespace TalreRix.SharedLocalBLL.Downloading
{
 public abstract class BaseUploadTaskInfo
 {
  public CommonStatus Status;
  public int GroupId;
  public int LocationId;
  public UploadLocationInfo StorageInfo;
  public int StoredBackupsetCount;
  public int ExpirationPeriod;

  public bool EncryptOnFly;
  public string Passphrase;

  public abstract string ToXml();
  public abstract string GetSummary();

  /// <summary>
  /// Reads only the expirationPeriod attribute, without building a task object; an empty string or
  /// malformed XML gives 0.
  /// </summary>
  public static int GetExpirationPeriod(string xml)
  {
   int result = 0;
   if(!string.IsNullOrEmpty(xml))
   {            
    try
    {
     var doc = new XmlDocument();
     doc.XmlResolver = null;
     doc.LoadXml(xml);
     XmlNode root = doc.FirstChild;

     result = XmlWorker.GetAttributeInt(root, "expirationPeriod", 0);
    }
    catch
    {
    }
   }
   return result;
  }

  public static string GetPassphrase(string xml, UploadStorageType storageType)
  {
   string result = string.Empty;
   if (!string.IsNullOrEmpty(xml))
   {
    try
    {
     var doc = new XmlDocument();
     doc.XmlResolver = null;
     doc.LoadXml(xml);
     XmlNode root = doc.FirstChild;

     // passphrase2 is always decrypted, so it takes precedence when present. Otherwise the
     // passphrase attribute is decrypted for Ftp storage, or for other types only when it looks
     // like Base64, and is returned as it stands in any other case. Any exception is swallowed,
     // and the value held at that moment is returned.
     result = XmlWorker.GetAttributeString(root, "passphrase2", string.Empty);
     if (!string.IsNullOrEmpty(result))
     {
      result = SettingsCrypter.StringEncrypter.DecryptValue(result);
     }
     else
     {
      result = XmlWorker.GetAttributeString(root, "passphrase", string.Empty);
      if(storageType == UploadStorageType.Ftp || SettingsCrypter.IsBase64(result))
      {
       result = SettingsCrypter.StringEncrypter.DecryptValue(result);
      }
     }
    }
    catch
    {
    }
   }
   return result;
  }

  public Schedule2UploadLocationInfo GetInfo()
  {
   // Only these fields travel as record columns; StoredBackupsetCount, ExpirationPeriod,
   // EncryptOnFly and Passphrase travel inside XmlParameters through the subclass's ToXml.
   return new Schedule2UploadLocationInfo()
   {
    GroupId = GroupId,
    LocationId = this.LocationId,
    XmlParameters = ToXml(),
    Status = Status,
    StorageInfo = StorageInfo
   };
  }

  public static BaseUploadTaskInfo CreateData(Schedule2UploadLocationInfo info)
  {
   BaseUploadTaskInfo data;
   switch (info.StorageInfo.Type)
   {
    case UploadStorageType.GalviRen:
     data = GalviRenTaskInfo.CreateFromXml(info.XmlParameters);
     break;
    case UploadStorageType.Ftp:
     data = FtpUploadTaskInfo.CreateFromXml(info.XmlParameters);
     break;
    default:
     throw new NotSupportedException(info.StorageInfo.Type.ToString());
   }

   // The XML does not carry these four fields, so they are copied from the record after parsing,
   // overwriting whatever the subclass factory left there.
   data.LocationId = info.LocationId;
   data.GroupId = info.GroupId;
   data.Status = info.Status;
   data.StorageInfo = info.StorageInfo;
   return data;
  }

  public static BaseUploadTaskInfo CreateDataForBackupWizard(UploadLocationInfo info)
  {
   BaseUploadTaskInfo data;
   switch (info.Type)
   {
    case UploadStorageType.GalviRen:
     data = new GalviRenTaskInfo();
     data.ExpirationPeriod = GalviRenTaskInfo.DEFAULT_EXPIRATION_PERIOD_IN_DAYS;
     break;
    case UploadStorageType.Ftp:
     data = new FtpUploadTaskInfo();
     data.ExpirationPeriod = FtpUploadStorage.DEFAULT_EXPIRATION_PERIOD_IN_DAYS;
     break;
    default:
     throw new NotSupportedException(info.Type.ToString());
   }
   // A wizard-created task starts disabled and takes its location id from the storage info, while
   // GroupId stays at 0.
   data.Status = CommonStatus.Disabled;
   data.StorageInfo = info;
   data.LocationId = info.Id;
   return data;
  }

  public static BaseUploadTaskInfo CreateDataFromXml(UploadStorageType storageType, string xml)
  {
   // Unlike CreateData, this leaves LocationId, GroupId, Status and StorageInfo at their defaults
   // for the caller to fill in.
   switch (storageType)
   {
    case UploadStorageType.GalviRen:
     return GalviRenTaskInfo.CreateFromXml(xml);     
    case UploadStorageType.Ftp:
     return FtpUploadTaskInfo.CreateFromXml(xml);
    default:
     throw new NotSupportedException(storageType.ToString());
   }
  }
 }

 public class GalviRenTaskInfo : BaseUploadTaskInfo
 {
  public const int DEFAULT_EXPIRATION_PERIOD_IN_DAYS = 7;

  public GalviRenTaskInfo()
  {
   // The period is set in the constructor, so a task created without XML, or whose XML fails to
   // parse early, still has a positive period.
   this.ExpirationPeriod = DEFAULT_EXPIRATION_PERIOD_IN_DAYS;
  }

  public override string ToXml()
  {
   StringBuilder sb = new StringBuilder();

   using (StringWriter stringWriter = new StringWriter(sb))
   {
    using (XmlTextWriter writer = new XmlTextWriter(stringWriter))
    {
     writer.WriteStartElement("root");

     // Counts and periods of zero or less are left out rather than written. On reading, a missing
     // period becomes 7 again, so a period of 0 comes back as 7.
     if (StoredBackupsetCount > 0)
     {
      writer.WriteAttributeString("storedBackupsetCount", StoredBackupsetCount.ToString());
     }

     if (ExpirationPeriod > 0)
     {
      writer.WriteAttributeString("expirationPeriod", ExpirationPeriod.ToString());
     }
     bool encod = this.EncryptOnFly;
     writer.WriteAttributeString("encryptOnFly", encod ? "1" : "0");
     // The passphrase is written, encrypted, only when on-the-fly encryption is on, so turning
     // encryption off drops the passphrase from the stored XML.
     if (encod)
     {
      var crPwd = SettingsCrypter.StringEncrypter.EncryptValue(this.Passphrase);
      writer.WriteAttributeString("passphrase2", crPwd);
     }

     writer.WriteEndElement();
    }
   }
   return sb.ToString();
  }

  public static GalviRenTaskInfo CreateFromXml(string xml)
  {
   // Parse errors are swallowed. Fields already read are kept, and the rest keep their defaults;
   // the passphrase is read last, so one that can no longer be decrypted is left unset.
   GalviRenTaskInfo taskInfo = new GalviRenTaskInfo();

   if (!string.IsNullOrEmpty(xml))
   {
    try
    {
     var doc = new XmlDocument();
     doc.XmlResolver = null;
     doc.LoadXml(xml);
     XmlNode root = doc.FirstChild;
     
     taskInfo.StoredBackupsetCount = XmlWorker.GetAttributeInt(root, "storedBackupsetCount", 0);
     taskInfo.ExpirationPeriod = XmlWorker.GetAttributeInt(root, "expirationPeriod", 0);
     if (taskInfo.ExpirationPeriod <= 0)
     {
      taskInfo.ExpirationPeriod = DEFAULT_EXPIRATION_PERIOD_IN_DAYS;
     }
     taskInfo.EncryptOnFly = XmlWorker.GetAttributeBool(root, "encryptOnFly", false);

     var crPass = XmlWorker.GetAttributeString(root, "passphrase2", string.Empty);
     if (!string.IsNullOrEmpty(crPass))
     {      
      taskInfo.Passphrase = SettingsCrypter.StringEncrypter.DecryptValue(crPass);
     }
     else
     {
      string tPass = XmlWorker.GetAttributeString(root, "passphrase", string.Empty);
      // A plain passphrase attribute is decrypted only when it looks like Base64; anything else is
      // taken as the passphrase itself.
      if (SettingsCrypter.IsBase64(tPass))
      {
       tPass = SettingsCrypter.StringEncrypter.DecryptValue(tPass);       
      }
      taskInfo.Passphrase = tPass;
     }
    }
    catch
    {
    }
   }
   return taskInfo;
  }

  public override string GetSummary()
  {
   return "GalviRen";
  }
 }
}
