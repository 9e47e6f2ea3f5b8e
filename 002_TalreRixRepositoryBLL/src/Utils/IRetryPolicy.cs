/*
 * Answers whether to retry, with the wait given as an out value, and can be reset.
 */
using System;

namespace TalreRix.RepositoryBLL.Utils {
	public interface IRetryPolicy {
		
		bool ShouldRetry(out TimeSpan retryInterval);

		void Reset();
	}
}
