namespace CloudBLL.BLL
{
	/// <summary>
	/// Kind of cloud storage the account uploads to: the vendor's storage service (Amazon S3
	/// behind it) or Azure blobs. Kept as an int in the account state file.
	/// </summary>
	public enum StorageType
	{
		StorageService = 0,
		AzureBlob = 1,

		AmazonS3 = StorageService,
		Amazon = StorageService
	}
}
