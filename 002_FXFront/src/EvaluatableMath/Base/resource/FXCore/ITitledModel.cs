/*
 * Models whose title string can be both read and replaced.
 */
namespace FXCore
{
    public interface ITitledModel
    {
        string title { get; set; }
    }
}
