/*
 * Declares a disposable FTP wrapper over FluentFTP types for listing a root folder and deleting
 * files and directories by path.
 */
using System;
using FluentFTP;
using System.Web.Services.Protocols;
using CloudBLL.BLL;
using RepositoryCode;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.AgentBLL.DAL;
using TalreRix.RepositoryBLL;

namespace TalreRix.AgentBLL.Uploading.Ftp
{
    public interface IFtpClientProxy : IDisposable
    {
        FtpListItem[] GetListing(string rootFolder);
        void DeleteFile(string path);
        void DeleteDirectory(string path);
    }
}
