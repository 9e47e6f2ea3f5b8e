// Stand-in for the vendor's blob storage accounts: containers in Azurite (the served npm package),
// made and signed with WindowsAzure.Storage over Azurite's well-known development account.
using System;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.RetryPolicies;

namespace CloudServices
{
	public class Blobs
	{
		/// <summary>
		/// Azurite's development account (its documented name and key).
		/// </summary>
		private const string AccountName = "devstoreaccount1";
		private const string AccountKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

		private readonly CloudBlobClient _Client;

		/// <summary>
		/// endpoint: Azurite's blob endpoint, e.g. http://127.0.0.1:10000/devstoreaccount1.
		/// </summary>
		public Blobs(string endpoint)
		{
			var account = CloudStorageAccount.Parse(String.Format("DefaultEndpointsProtocol=http;AccountName={0};AccountKey={1};BlobEndpoint={2}", AccountName, AccountKey, endpoint));
			_Client = account.CreateCloudBlobClient();
			_Client.DefaultRequestOptions = new BlobRequestOptions { RetryPolicy = new NoRetry(), MaximumExecutionTime = TimeSpan.FromSeconds(10) };
		}

		/// <summary>
		/// Makes the containers that are missing, trying again until Azurite answers.
		/// </summary>
		public void CreateContainers(string[] names)
		{
			while (true)
			{
				try
				{
					foreach (string name in names)
						_Client.GetContainerReference(name).CreateIfNotExists();
					return;
				}
				catch (StorageException)
				{
					System.Threading.Thread.Sleep(2000);
				}
			}
		}

		/// <summary>
		/// The URL of the container with a SAS query that lets its holder read, write, list and
		/// delete blobs for a day.
		/// </summary>
		public string SasUrl(string containerName)
		{
			CloudBlobContainer container = _Client.GetContainerReference(containerName);
			string sas = container.GetSharedAccessSignature(new SharedAccessBlobPolicy
			{
				Permissions = SharedAccessBlobPermissions.Read | SharedAccessBlobPermissions.Write | SharedAccessBlobPermissions.List | SharedAccessBlobPermissions.Delete | SharedAccessBlobPermissions.Create | SharedAccessBlobPermissions.Add,
				SharedAccessStartTime = DateTimeOffset.UtcNow.AddMinutes(-5),
				SharedAccessExpiryTime = DateTimeOffset.UtcNow.AddDays(1)
			});
			return container.Uri + sas;
		}

		public bool Exists(string containerName, string blobName)
		{
			return _Client.GetContainerReference(containerName).GetBlockBlobReference(blobName).Exists();
		}

		public void Delete(string containerName, string blobName)
		{
			_Client.GetContainerReference(containerName).GetBlockBlobReference(blobName).DeleteIfExists();
		}
	}
}
