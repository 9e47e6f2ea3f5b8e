/*
 * Accepts a string only when it parses as an absolute URI whose scheme is http or https; null and
 * empty strings return false.
 */
using System;

namespace TalreRix.RepositoryBLL.Utils
{
	public class UrlValidator
	{
		public static bool IsValidUrl(string url)
		{
			if (string.IsNullOrEmpty(url))
				return false;

			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
				return false;

			if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
				return false;

			return true;
		}
	}
}
