/*
 * Models that expose their text through a read-only getText property.
 */
namespace FXCore
{
    public interface ITextModel
    {
        string getText { get; }
    }
}
