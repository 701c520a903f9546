using System.IO;

namespace FXCore
{
    public interface IResources
    {
        Stream productInfoStream { get; }
        Stream documentStream { get; }
        Stream documentIndexStream { get; }
        Stream solutionStream { get; }
        Stream solutionIndexStream { get; }
        Stream problemTemplateStream { get; }
        Stream wordsStream { get; }

        Stream fontFile(Font.TypeFace face, Font.TypeStyle style);
    }
}
