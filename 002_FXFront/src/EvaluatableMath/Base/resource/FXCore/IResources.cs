/*
 * Resource streams for product info, documents, solutions, their indexes, problem templates and
 * words, plus one font stream for each face and style pair.
 */
using System.IO;

namespace FXCore
{
    public interface IResources
    {
        System.IO.Stream productInfoStream { get; }
        System.IO.Stream documentStream { get; }
        System.IO.Stream documentIndexStream { get; }
        System.IO.Stream solutionStream { get; }
        System.IO.Stream solutionIndexStream { get; }
        System.IO.Stream problemTemplateStream { get; }
        System.IO.Stream wordsStream { get; }

        System.IO.Stream fontFile(Font.TypeFace face, Font.TypeStyle style);
    }
}
