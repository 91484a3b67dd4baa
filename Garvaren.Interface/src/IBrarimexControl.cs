/*
 * Contract pairing Initialize, which takes an untyped data provider, with a boolean
 * ValidateAndSave.
 */
namespace Garvaren.Interface
{
    public interface IBrarimexControl
    {
        void Initialize(object dataProvider);
        bool ValidateAndSave();
    }
}
