/*
 * Wraps one Expression: it is read through a property and replaced through setExpression.
 */
namespace FXCore
{
    public interface IExpressionWrapper
    {
        Expression expression { get; }
        void setExpression(Expression expr);
    }
}
