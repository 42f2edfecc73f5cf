/*
 * Types that report failures through an OnError event instead of throwing, as the XML serializers
 * do.
 */
using System;

namespace DRAREREX.Misc
{
	public interface IErrorReporter
	{
		event ContainingEventHandler<Exception> OnError;
	}
}
