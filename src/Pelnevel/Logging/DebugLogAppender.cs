/*
 * BaseLogAppender keeps the logger passed to Initialize. UnityLogAppender forwards each log item
 * to Unity's console, choosing the Debug call from a delegate table indexed by the item's numeric
 * log type. The class name is prefixed to the message when present.
 */
using System;
using UnityEngine;

namespace Pelnevel.Logging
{
	public abstract class BaseLogAppender : ILogAppender
	{
		
		protected GLogger logger;
		public abstract void Log (GLogItem item);
		
		protected BaseLogAppender ()
		{
		}
		
		public virtual void Initialize (GLogger logger)
		{
			this.logger = logger;
		}
		
		public virtual void Shutdown ()
		{
		}
	}
	
	public class UnityLogAppender : BaseLogAppender
	{
		
		private Action<object>[] logDelegate;
		
		public UnityLogAppender () : base ()
		{
			// Indexed by the log type's int value. Slots 1 and 2 log normally, 4 logs a warning,
			// and 8, 16 and 32 log errors.
			logDelegate = new Action<object>[64];
			logDelegate[1] = delegate(object o){
				Debug.Log (o);
			};
			logDelegate[2] = delegate(object obj) {
				Debug.Log (obj);
			};
			logDelegate[4] = delegate(object obj) {
				Debug.LogWarning (obj);
			};
			logDelegate[8] = delegate(object obj) {
				Debug.LogError (obj);
			};
			logDelegate[16] = delegate(object obj) {
				Debug.LogError (obj);
			};
			logDelegate[32] = delegate(object obj) {
				Debug.LogError (obj);
			};
		}
		
		public override void Log (GLogItem item)
		{
			if (!string.IsNullOrEmpty(item.classname)) {
				logDelegate [(int)item.logType] (string.Format ("{0}:{1}\n{2}", item.classname, item.message, item.meta));
			} else {
				logDelegate [(int)item.logType] (string.Format ("{0}\n{1}", item.message, item.meta));
			}
		}
	}
}
