using System;

namespace TalreRix.RepositoryBLL.Interfaces
{
	/// <summary>Error severity degree.</summary>
	/// <remarks>Негласное правило - значения имеют представление 0x00x01x02x04 например - при увелечении использованное цифры = 4</remarks>
	public enum ErrorSeverityType
	{
		/// <summary>
		/// Unknown is 0, the default. From 1 to 5 severity decreases, so a smaller non-zero value
		/// means a worse error.
		/// </summary>
		Unknown = 0,
		/// <summary>Не могу продолжить работу, необходимо выполнить действия пользователем.</summary>
		Вlocker = 1,
		/// <summary>Операция не может быть продолжена, необходимо вмешательства администратора на сервере.</summary>
		Сritical = 2,
		/// <summary>Операция не может быть выполнена, необходимо перезапустить ее еще раз.</summary>
		Major = 3,
		/// <summary>Некоторые тяжелые операции могут быть не выполнены, не влияет на основную функциональность системы.</summary>
		Minor = 4,
		/// <summary>Незначительные сообщения, недоступные иным пользователям, нежели разработчику</summary>
		Trivial = 5
	}

	/// <summary>
	/// Called for errors added to an IErrorManager. The overloads without a severity leave the
	/// level to the implementer.
	/// </summary>
	public interface IErrorListener
	{
		/// <summary>
		/// When a new error is added to some <see cref="IErrorManager"/>.
		/// </summary>
		void OnAddError(Exception exception);
		void OnAddError(string text);
		void OnAddError(ErrorSeverityType severity, Exception exception);
		void OnAddError(ErrorSeverityType severity, string text);
		/// <summary>
		/// Log takes plain text and sits apart from the error overloads.
		/// </summary>
		void Log(string text);
	}
}
