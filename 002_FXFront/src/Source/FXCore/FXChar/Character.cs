/*
 * Generic Character that keeps its model content typed as T and also hands it to attachContent, so
 * the base getModel builds from the same object.
 */
namespace FXCore
{
    public class CharacterT<T> : Character where T : ModelContent
    {
        T __tcontent;

        public CharacterT(int id, T tcontent = null) : base(id)
        {
            __tcontent = tcontent;
            if (tcontent != null)
                attachContent(tcontent);
        }

        public T content { get { return __tcontent; } }
        public void setContent(T _content)
        {
            __tcontent = _content;
            attachContent(_content);
        }
    }
}
