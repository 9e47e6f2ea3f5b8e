/*
 * Persists the file and folder entries of a file set in FileSet_Files and feeds the upload queue.
 * Save inserts when Id <= 0, storing the new Id on the object; otherwise it updates status,
 * modified time and size. GetForTaskId loads one task's entries keyed by combined path and deletes
 * duplicate rows as it reads them. PendNextFilesForUpload selects the oldest-modified file entries
 * in the Uploading or Pending state and marks them Pending in the same transaction. MarkAs and
 * DeleteItems act on lists of entries by their Ids.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using TalreRix.SharedLocalBLL.DALSerializable;
using System.IO;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DAL.Factories;

namespace TalreRix.AgentBLL.DalFactories
{
	public class FileSetFilesDbFactory : BaseDbFactory
	{
		public FileSetFilesDbFactory(SyncCeEngine connection)
			: base(connection)
		{
		}

		protected override string TableName
		{
			get
			{
				return "FileSet_Files";
			}
		}

		#region Save

		/// <summary>
		/// An Id of 0 or below means the entry has not been stored yet. Once Insert writes back the
		/// new Id, later Save calls go through Update.
		/// </summary>
		public void Save(FileSetFile file)
		{
			ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				if (file.Id <= 0)
				{
					Insert(file, transaction);
				}
				else
				{
					Update(file, transaction);
				}
				return;
			});
		}

		/// <summary>
		/// The base Insert returns the new row's Id, which is assigned to file.Id.
		/// </summary>
		private void Insert(FileSetFile file, System.Data.IDbTransaction transaction)
		{
			var oFields = new Dictionary<string, object>();

			oFields.Add("DateCreated", DateTime.UtcNow);
			oFields.Add("Status", (int)file.Status);
			oFields.Add("TaskId", file.TaskId);
			oFields.Add("EntityType", (int)file.EntityType);
			oFields.Add("LastModified", file.LastModified);
			oFields.Add("FileSize", file.Size);
			oFields.Add("Name", file.Name);
			oFields.Add("Path", file.Path);
			oFields.Add("ParentId", file.ParentId);

			file.Id = Insert(transaction, oFields);
		}



		/// <summary>
		/// Only Status, LastModified and FileSize change on update. Name, Path, TaskId, ParentId
		/// and EntityType keep the values they were inserted with.
		/// </summary>
		private void Update(FileSetFile task, System.Data.IDbTransaction transaction)
		{
			var oWhere = SqlQueryPart.CreateWhere("Id", task.Id);

			var oFields = new Dictionary<string, object>();
			oFields.Add("Status", (int)task.Status);
			oFields.Add("LastModified", task.LastModified);
			oFields.Add("FileSize", task.Size);

			Update(oWhere, oFields, transaction);
		}

		#endregion // Save

		#region Reader

		/// <summary>
		/// Maps one row to a FileSetFile. The FileSize column becomes Size, and the integer columns
		/// are cast to their enums.
		/// </summary>
		protected override object FillInfo(System.Data.IDataReader dataReader)
		{
			return new FileSetFile
			{
				Id = Convert.ToInt32(dataReader["Id"]),
				Status = (FileSetFileStatus)Convert.ToInt32(dataReader["Status"]),
				TaskId = Convert.ToInt32(dataReader["TaskId"]),
				EntityType = (FileSystemObjectType)Convert.ToInt32(dataReader["EntityType"]),
				LastModified = Convert.ToDateTime(dataReader["LastModified"]),
				Size = Convert.ToInt64(dataReader["FileSize"]),
				Name = Convert.ToString(dataReader["Name"]),
				Path = Convert.ToString(dataReader["Path"]),
				ParentId = Convert.ToInt32(dataReader["ParentId"])
			};
		}

		#endregion // Reader


		#region GetForTaskId



		public Dictionary<string, FileSetFile> GetForTaskId(int taskId)
		{
			var oWhere = SqlQueryPart.CreateWhere("TaskId", taskId);

			// ORDER BY Id DESC makes the newest row for a path arrive first, so that row is the
			// one kept. For example, if rows 7 and 3 share a path, row 7 is returned and row 3 is
			// deleted.
			string sSql = String.Format(@"SELECT * FROM {0} WHERE {1} ORDER BY Id DESC", TableName, oWhere.Text);

			// Keys compare case-insensitively, so "C:\A\x.txt" and "c:\a\X.TXT" count as the same
			// entry.
			Dictionary<string, FileSetFile> files = new Dictionary<string, FileSetFile>(StringComparer.OrdinalIgnoreCase);
			ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				using (System.Data.IDbCommand cmd = CreateCommand(transaction, sSql))
				{
					oWhere.ApplyParametersToCmd(cmd);

					using (System.Data.IDataReader reader = cmd.ExecuteReader())
					{

						while (reader.Read())
						{
							var file = (FileSetFile)FillInfo(reader);

							// The key is Path.Combine(Path, Name). For example, Path "C:\data" and
							// Name "x.txt" give "C:\data\x.txt".
							string fullPath = Path.Combine(file.Path, file.Name);

							if (!files.ContainsKey(fullPath))
							{
								files.Add(fullPath, file);
							}
							else
							{
								// This should never execute. But in case of any "mistakes"
								// Let's clean up duplicated entries as well
								var oWhereDeleted = string.Format("Id = {0}", file.Id);

								// The duplicate row is deleted by Id inside the same transaction
								// and is left out of the returned dictionary.
								Delete(oWhereDeleted, transaction);
							}
						}
					}
				}
				return;
			});
			return files;

		}

		#endregion

		#region Uppload related

		public FileSetFile[] PendNextFilesForUpload(int count)
		{
			List<FileSetFile> files = new List<FileSetFile>();

			ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				// Returns at most count rows. Entries still in the Uploading state are included
				// along with Pending ones, with the oldest LastModified first.
				var cmdText = string.Format(@"
SELECT TOP {0} *
FROM {1}
WHERE
	Status in ({2}, {3}) and EntityType = {4}
ORDER BY LastModified
",
					count,
					TableName,
					(int)FileSetFileStatus.Uploading,
					(int)FileSetFileStatus.Pending,
					(int)FileSystemObjectType.File);

				using (System.Data.IDbCommand cmd = CreateCommand(transaction, cmdText))
				{
					using (System.Data.IDataReader reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							var file = (FileSetFile)FillInfo(reader);
							files.Add(file);
						}
					}
				}

				// Every selected row, including those that were Uploading, is set to Pending
				// before the transaction ends. When nothing was selected, MarkAs returns without
				// running an update.
				MarkAs(files, FileSetFileStatus.Pending, transaction);
			});

			return files.ToArray();
		}

		/// <summary>
		/// Uses the same filter and order as PendNextFilesForUpload, but with no row limit and
		/// without changing any status.
		/// </summary>
		public FileSetFile[] GetAllFilesForUpload()
		{
			List<FileSetFile> files = new List<FileSetFile>();

			ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				var cmdText = string.Format(@"
SELECT *
FROM {0}
WHERE
	Status in ({1}, {2}) and EntityType = {3}
ORDER BY LastModified
",
					TableName,
					(int)FileSetFileStatus.Uploading,
					(int)FileSetFileStatus.Pending,
					(int)FileSystemObjectType.File);

				using (System.Data.IDbCommand cmd = CreateCommand(transaction, cmdText))
				{
					using (System.Data.IDataReader reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							var file = (FileSetFile)FillInfo(reader);
							files.Add(file);
						}
					}
				}
			});

			return files.ToArray();
		}

		public void MarkAs(List<FileSetFile> files, FileSetFileStatus status)
		{
			ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				MarkAs(files, status, transaction);
			});
		}

		/// <summary>
		/// Builds an Id list filter; for example, Ids 4 and 9 give "Id in (4, 9)". A null or empty
		/// list returns early, so no "in ()" clause is ever produced.
		/// </summary>
		private void MarkAs(List<FileSetFile> files, FileSetFileStatus status, System.Data.IDbTransaction transaction)
		{
			if (files == null || files.Count == 0)
			{
				return;
			}

			var oWhereText = String.Format(@"Id in ({0})", string.Join(", ", files.Select(x => x.Id.ToString()).ToArray()));
			SqlQueryPart oWhere = new SqlQueryPart(oWhereText);

			var oFields = new Dictionary<string, object>();
			oFields.Add("Status", (int)status);


			Update(oWhere, oFields, transaction);
		}

		#endregion

		#region Clean Up

		/// <summary>
		/// Deletes in batches of 100 Ids, with each batch going through its own Delete call. For
		/// example, 250 entries give batches of 100, 100 and 50. A null or empty list does nothing.
		/// </summary>
		public void DeleteItems(List<FileSetFile> files)
		{
			if (files == null || files.Count == 0)
			{
				return;
			}

			var oIdsList = files.Select(x => x.Id.ToString()).ToArray();

			int groupSize = 100;
			int index = 0;

			while (index < oIdsList.Length)
			{
				int iTakeCount = Math.Min(groupSize, oIdsList.Length - index);

				// The four-argument string.Join joins only the current slice, starting at index
				// and taking iTakeCount items.
				var oWhereText = String.Format(@"Id in ({0})", string.Join(", ", oIdsList, index, iTakeCount));

				Delete(oWhereText);

				index += groupSize;
			}
		}

		#endregion // Clean up
	}
}
