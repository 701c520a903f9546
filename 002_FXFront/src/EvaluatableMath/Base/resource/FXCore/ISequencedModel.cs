/*
 * Contract for models that carry a readable and writable integer index.
 */
namespace FXCore
{
    public interface ISequencedModel
    {
        int index { get; set; }
    }
}
