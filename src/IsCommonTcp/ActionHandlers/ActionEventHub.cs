/*
 * Holds one shared ActionEventHub, created and started on first access through Hub; later accesses
 * return that same instance without starting it again.
 */
using System;
using System.Threading;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

using DalneVex.TCAT;
using DalneVex.TCAT.Message;

namespace IsCommonTcp.ActionHandlers
{
	public sealed class ActionEventHub : ActionEventHubBase
	{
		//Singleton
		private static ActionEventHub m_hub = null;
		public static ActionEventHub Hub {
			// The lock lets only one caller run the null check at a time, so only one hub is
			// created and started.
			[MethodImpl( MethodImplOptions.Synchronized )]
			get {
				if( m_hub == null ) {
					m_hub = new ActionEventHub();
					m_hub.Start();
					Thread.Sleep( 10 );	//Delay to avoid Action confliction.
				}
				return m_hub;
			}
		}

		private ActionEventHub()
		{
			Initialize();
		}

		private void Initialize()
		{
		}
	}
}
