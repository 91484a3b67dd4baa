/*
 * Lets a type save its state to, and load from, a Serializer.
 */
namespace Brarimex.Utilities
{
	public interface ISerializer
	{
		void Save(Serializer serializer);
		void Load(Serializer serializer);
	}
}
