/*
 * Mirrors the synchronous and asynchronous delegate-invocation pattern, where EndInvoke takes the
 * IAsyncResult that BeginInvoke returned, plus DoEvents.
 */
using System;

namespace SeldaDor
{
	/// <summary>
	/// System.ComponentModel.ISynchronizeInvoke に似たインターフェース。
	/// DoEventsメソッドを追加した。
	/// </summary>
	public interface ISyncInvoke
	{
		object Invoke(System.Delegate method);
		object Invoke(System.Delegate method, object[] args);
		IAsyncResult BeginInvoke(System.Delegate method);
		IAsyncResult BeginInvoke(System.Delegate method, params object[] args);
		object EndInvoke(IAsyncResult asyncResult);
		void DoEvents();
	}
}
