using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.Ums;

namespace TalreRix.SharedLocalBLL.UmsLight
{
    /// <summary>
    /// Wrapper of the vendor's public service at the given URL, with the error handling of the
    /// other service wrappers.
    /// </summary>
    public class PublicServiceWrapper : BaseUmsWrapper
    {
        private readonly string _ServiceUrl;

        public string ServiceUrl
        {
            get { return _ServiceUrl; }
        }

        public PublicServiceWrapper(IErrorManager errorManager, int webExTimeout, string serviceUrl)
            : base(errorManager, webExTimeout, false)
        {
            _ServiceUrl = serviceUrl;
        }
    }
}
