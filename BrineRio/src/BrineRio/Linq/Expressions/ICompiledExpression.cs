/*
 * Internal contract that exposes the LambdaExpression an implementing object holds.
 */
using System.Linq.Expressions;

namespace BrineRio.Linq.Expressions
{
	internal interface ICompiledExpression
	{
		LambdaExpression Expression { get; }
	}
}
