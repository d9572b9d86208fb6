/*
 * Bundles the state of one root context. The connection settings, culture-specific resources,
 * Daltavo services and IBM services are fixed at construction. Beside them sit a changeable
 * session handle, a cache of system variable values keyed by string, and a transaction flag.
 * ThreadId records the managed thread that called the constructor.
 */
using System.Threading;
using System.Collections.Generic;

namespace LorvaVel.EntityModel
{
	internal class RootContextData
	{
		#region IBM server connection settings

		public readonly int ThreadId;

		public readonly ContextConnectionSettings Properties;

        public readonly CultureSpecific CultureSpecific;

        public readonly DaltavoServices DaltavoServices;

        public readonly IbmServices IbmServices;

		#endregion

		#region Active object instances

		public SessionHandle Session;

		public readonly Dictionary<string,object> SysVarCache = new Dictionary<string, object>();

        public bool IsInTransaction = false;

		#endregion


        public RootContextData(ContextConnectionSettings properties,
            CultureSpecific cultureSpecific, DaltavoServices daltavoServices, IbmServices ibmServices)
		{
			this.Properties = properties;

			this.ThreadId = Thread.CurrentThread.ManagedThreadId;

            this.CultureSpecific = cultureSpecific;
			this.DaltavoServices = daltavoServices;
			this.IbmServices = ibmServices;

		}
	}
}
