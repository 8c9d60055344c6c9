/*
 * Delegate shapes for constructor, method and member access; MemberSetter takes its target by ref
 * so writes to a struct reach the caller's copy.
 */
using System.Reflection.Emit;
using System.Linq.Expressions;

namespace Vexe.Fast.Reflection
{
    public delegate T CtorInvoker<T>(object[] parameters);
    public delegate TReturn MethodCaller<TTarget, TReturn>(TTarget target, object[] args);
    public delegate TReturn MemberGetter<TTarget, TReturn>(TTarget target);
    public delegate void MemberSetter<TTarget, TValue>(ref TTarget target, TValue value);
}
