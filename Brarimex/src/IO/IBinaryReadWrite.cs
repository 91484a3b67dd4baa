/*
 * Lets a type write itself to BrarimexBinaryWriter and read from BrarimexBinaryReader.
 */
namespace Brarimex.IO
{
	public interface IBinaryReadWrite
	{
		void Write(BrarimexBinaryWriter writer);
		void Read(BrarimexBinaryReader reader);
	}
}
