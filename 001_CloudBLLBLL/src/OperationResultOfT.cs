using System;

namespace CloudBLL.BLL
{
	/// <summary>
	/// Result that carries a value: Data is set on success and stays default on failure.
	/// </summary>
	public class OperationResult<T> : OperationResult
	{
		public T Data { get; set; }

		public OperationResult()
		{
		}

		public static OperationResult<T> GetSuccessful(T data)
		{
			OperationResult<T> result;
			result = new OperationResult<T>() { Data = data, Type = ResultType.Success, MinutesToWait = 0, FailReason = UmsFailReason.Unknown };
			return result;
		}

		public static new OperationResult<T> GetFailed(UmsFailReason failReason, int minutesToWait)
		{
			OperationResult<T> result;
			result = new OperationResult<T>() { Type = ResultType.Fail, FailReason = failReason, MinutesToWait = minutesToWait };
			return result;
		}
	}
}
