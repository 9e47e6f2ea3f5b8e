namespace RepositoryCode
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.vendor.example/")]
    public enum StreamCompressionType
    {
        Unknown,
        Gzip,
        QuickLz
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.vendor.example/")]
    public enum TransmittedSectionType
    {
        BackupMetadata,
        BackupData,
        BackupFilestreamMetadata,
        BackupFilestreamData,
        BackupLogAndMetadata,
        Chains,
        Fragments,
        HashList,
        Finish,
        RevisionHeader
    }
}
