/*
 * Per-object record for the object cache, holding its lifecycle status, a cache id and, when the
 * cache manager traces calls, a list of captured call stacks. Destroying the object reports it to
 * ObjectCacheManager.SetDestroyed.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen
{
	public class CachedObject : MonoBehaviour {
	
		public enum Status {
			None,
			Cached,
			InUse,
			Removed,
			Destroying,
			Destroyed,
		}

		public Status				status;
		public Guid					cacheId;

		public List<string>			callStackList = new List<string>();

		public bool canReturnToCache
		{
			// An object can go back to the cache only from InUse or Destroying; every other status
			// refuses.
			get { return ( (status == Status.InUse) || (status == Status.Destroying) ); }
		}

		protected virtual void OnDestroy()
		{
			ObjectCacheManager.SetDestroyed( this );
		}

		/// <summary>
		/// One builder is shared by every instance, so each method clears it before use.
		/// </summary>
		private static StringBuilder	sb = new StringBuilder();
		public void AddCallStack()
		{
			if ( !ObjectCacheManager.instance || !ObjectCacheManager.instance.traceCallStack ) {
				return;
			}

			var st = new StackTrace(true);
			var frames = st.GetFrames();

			sb.Length = 0;

			// The hierarchy path is recorded only when the object is not under a cache manager.
			if ( !UnityUtil.FindInParents<ObjectCacheManager>( transform ) ) {
				sb.Append( "Hierarchy : " ).Append( UnityUtil.GetHierarchyPath( transform ) );
			}

			// Starts at frame 1 to leave out AddCallStack's own frame.
			for( var i = 1; i < frames.Length; ++i ) {
				sb.Append( frames[i].ToString() );
				sb.Append( "\n" );
			}

			callStackList.Add( sb.ToString() );

			sb.Length = 0;
		}

		public string GetAllCallStacks()
		{
			if ( !ObjectCacheManager.instance || !ObjectCacheManager.instance.traceCallStack ) {
				return string.Empty;
			}

			sb.Length = 0;
			foreach( var cs in callStackList ) {
				sb.Append( "-------\n" );
				sb.Append( cs );
			}

			return sb.ToString();
		}
	}
}
