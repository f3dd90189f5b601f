/*
 * Compiles a delegate for one constructor. The delegate casts each element of an object array to
 * the matching parameter type, calls the constructor and returns the new instance as object.
 */
using System.Linq.Expressions;
using System.Reflection;

// builds the ObjectActivator the factories create their classes with
public static class oa {
	public static ObjectActivator<T> GetActivator<T> (ConstructorInfo ctor) {
		ParameterInfo[] parameters = ctor.GetParameters();
		ParameterExpression args = Expression.Parameter(typeof(object[]), "args");
		Expression[] argExps = new Expression[parameters.Length];
		for (int i = 0; i < parameters.Length; i++) {
			// A wrong argument count or type shows up only when the delegate runs, as
			// IndexOutOfRangeException or InvalidCastException.
			argExps[i] = Expression.Convert(Expression.ArrayIndex(args, Expression.Constant(i)), parameters[i].ParameterType);
		}
		Expression create = Expression.Convert(Expression.New(ctor, argExps), typeof(object));
		return Expression.Lambda<ObjectActivator<T>>(create, args).Compile();
	}
}
