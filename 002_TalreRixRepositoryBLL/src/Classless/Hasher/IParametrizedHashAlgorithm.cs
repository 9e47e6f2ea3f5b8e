/*
 * Lets a hash algorithm expose its HashAlgorithmParameters through one read-only property.
 */
namespace Classless.Hasher
{
	public interface IParametrizedHashAlgorithm
	{
		HashAlgorithmParameters Parameters { get; }
	}
}
