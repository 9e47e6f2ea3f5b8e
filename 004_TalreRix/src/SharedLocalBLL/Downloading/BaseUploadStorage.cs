/*
 * Describes where backups get uploaded and converts each such location to and from its stored
 * form, which is a storage type plus an XML parameter string. CreateFrom picks the concrete class
 * from the type and parses the XML, and PackInfo does the reverse through the subclass's ToXml.
 * FtpUploadStorage keeps its password encrypted in the XML and in plain form in memory, while
 * GalviRenUploadStorage carries no parameters at all.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Workers;
using TalreRix.SharedLocalBLL.Crypting;

namespace TalreRix.SharedLocalBLL.Downloading
{
 public abstract class BaseUploadStorage
 {
  /// <summary>
  /// Id is not part of the XML; CreateFrom sets it after construction, and PackInfo copies it out
  /// beside the parameters.
  /// </summary>
  public int Id;
  public readonly UploadStorageType Type;

  public abstract string ToXml();

  public BaseUploadStorage(UploadStorageType type)
  {
   Type = type;
  }

  public static BaseUploadStorage CreateFrom(int id, UploadStorageType type, string xmlParameters)
  {
   BaseUploadStorage ustorage;
   // The GalviRen branch ignores xmlParameters entirely, so only the Ftp branch can yield null,
   // which happens when the XML is null or empty.
   switch (type)
   {
    case UploadStorageType.GalviRen:   
     ustorage = new GalviRenUploadStorage();
     break;
    case UploadStorageType.Ftp:
     ustorage = FtpUploadStorage.FromXml(xmlParameters);
     break;
    default:
     throw new NotSupportedException(type.ToString());
   }
   if (ustorage == null)
    throw new ArgumentException(string.Format("Location.Parameters={0}", xmlParameters));
   ustorage.Id = id;
   return ustorage;
  }

  public static BaseUploadStorage CreateFrom(UploadLocationInfo info)
  {
   return CreateFrom(info.Id, info.Type, info.XmlParameters);
  }

  public UploadLocationInfo PackInfo()
  {
   string par = this.ToXml();
   UploadLocationInfo info = new UploadLocationInfo()
   {
    Id = this.Id,
    XmlParameters = par,
    Type = this.Type
   };
   return info;
  }
 }

 public class FtpUploadStorage : BaseUploadStorage
 {
  public const int DEFAULT_EXPIRATION_PERIOD_IN_DAYS = 7;
  public const int DEFAULT_FTP_PORT = 21;
  public string Host;
  public int Port = DEFAULT_FTP_PORT;
  public string Login;
  public string Password;
  public bool UsePassive;
  public bool UseSsl;

  public string RootPath;

  public FtpUploadStorage()
   : base(UploadStorageType.Ftp)
  {
  }

  public static FtpUploadStorage FromXml(string xml)
  {
   if (string.IsNullOrEmpty(xml))
    return null;

   try
   {
    var doc = new XmlDocument();
    // Clearing the resolver keeps LoadXml from fetching external DTDs or entities named in the
    // stored string.
    doc.XmlResolver = null;
    doc.LoadXml(xml);
    XmlNode root = doc.FirstChild;

    var crPwd = XmlWorker.GetAttributeString(root, "password", string.Empty);
    // Decryption runs before the object is built, and the catch below rethrows, so if decrypting
    // fails, FromXml throws and returns no object.
    var deCrPwd = SettingsCrypter.StringEncrypter.DecryptValue(crPwd);

    var pars = new FtpUploadStorage()
    {
     Host = XmlWorker.GetAttributeString(root, "host", string.Empty),
     Port = XmlWorker.GetAttributeInt(root, "port", DEFAULT_FTP_PORT),
     Login = XmlWorker.GetAttributeString(root, "login", string.Empty),
     Password = deCrPwd,
     UsePassive = XmlWorker.GetAttributeBool(root, "passive", true),
     UseSsl = XmlWorker.GetAttributeBool(root, "useSsl", false),
     RootPath = XmlWorker.GetAttributeString(root, "path", string.Empty)
    };
    return pars;
   }
   catch
   {
    throw;
   }
  }

  public override string ToXml()
  {
   StringBuilder sb = new StringBuilder();

   using (StringWriter stringWriter = new StringWriter(sb))
   {
    using (XmlTextWriter writer = new XmlTextWriter(stringWriter))
    {
     writer.WriteStartElement("root");
     // The version attribute is only written; FromXml does not read it back.
     writer.WriteAttributeString("version", "1");

     writer.WriteAttributeString("host", Host);
     writer.WriteAttributeString("port", Port.ToString());
     writer.WriteAttributeString("login", Login);

     var pwd = SettingsCrypter.StringEncrypter.EncryptValue(Password);
     writer.WriteAttributeString("password", pwd);
     writer.WriteAttributeString("passive", UsePassive ? "1" : "0");
     writer.WriteAttributeString("useSsl", UseSsl ? "1" : "0");
     writer.WriteAttributeString("path", RootPath);
     writer.WriteEndElement();
    }
   }
   return sb.ToString();
  }

  public static bool AreEquals(FtpUploadStorage obj1, FtpUploadStorage obj2)
  {
   // The same reference, including both being null, counts as equal. Id and Type are not compared,
   // and strings are compared ordinally and case-sensitively, so "Host" and "host" differ.
   if (object.ReferenceEquals(obj1, obj2) == true)
    return true;

   if (obj1 == null || obj2 == null)
    return false;

   if (obj1.Host != obj2.Host ||
    obj1.Port != obj2.Port ||
    obj1.Login != obj2.Login ||
    obj1.Password != obj2.Password ||
    obj1.UsePassive != obj2.UsePassive ||
    obj1.UseSsl != obj2.UseSsl ||
    obj1.RootPath != obj2.RootPath)
    return false;

   return true;
  }

  public string GetUrl()
  {
   var url = "ftp://" + this.Host;

   if (!string.IsNullOrEmpty(this.RootPath))
   {
    if (!this.RootPath.StartsWith("/"))
    {
     url += "/";
    }
    url += this.RootPath;
   }
   return url;
  }
 }

 public class GalviRenUploadStorage : BaseUploadStorage
 {
  public GalviRenUploadStorage()
   : base(UploadStorageType.GalviRen)
  {
  }

  public override string ToXml()
  {
   // With no parameters, PackInfo stores an empty string, which CreateFrom accepts because its
   // GalviRen branch never parses it.
   return string.Empty;
  }
 }
}
