/*
 * Disposable contract that receives log messages in batches as arrays.
 */
using System;

namespace Sellano.Common
{
	public interface ILogSink : IDisposable
	{
		void WriteLog(LogMessage[] messages);
	}
}
