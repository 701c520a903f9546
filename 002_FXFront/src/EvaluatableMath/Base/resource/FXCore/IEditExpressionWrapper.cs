/*
 * Contract for objects exposing a settable list of editable expressions.
 */
using System.Collections.Generic;

namespace FXCore
{
    public interface IEditExpressionWrapper
    {
        List<Expression> editExpressions { get; set; }
    }
}
