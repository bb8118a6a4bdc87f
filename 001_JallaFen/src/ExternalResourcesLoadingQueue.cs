using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace JallaFen
{
	/// <summary>
	/// Cache reading queue. Use this instead of loading externalResources directly
	/// </summary>
	public class ExternalResourcesLoadingQueue : Queue<KeyValuePair<string, int>>
	{
		/// <summary>
		/// Called once per bundle loaded without error, before the next download starts.
		/// </summary>
		public System.Action<ExternalResource> elementCallback;
		/// <summary>
		/// Called when the queue runs out; also called immediately if started while empty.
		/// </summary>
		public System.Action queueCallback;
		
		private bool _isStarted = false;
		private float _total;
		private float _downloaded = 0f;
		private float _failed = 0f;
		
		public float Progress
		{
			get
			{
				// Before the first start the total is 0, so progress reads 0 rather than dividing
				// by zero.
				if(_total < 1)
				{
					return 0f;
				}
				else
				{
					// Failures count as finished. Example: 4 queued, 2 loaded, 1 failed gives
					// 0.75.
					return Mathf.Clamp((_failed+_downloaded)/ _total, 0f, 1f);
				}
			}
			
		}
		
		public int DownloadedCount
		{
			get
			{
				return (int)_downloaded;
			}
		}
		
		public int FailedCount
		{
			get
			{
				return (int)_failed;
			}
		}
		
		public KeyValuePair<string, int> Current{get;private set;}
		
		public void Enqueue(string url, int version = 0)
		{
			this.Enqueue(new KeyValuePair<string,int>(url, version));
		}
		
		public void StartDownload()
		{
			// Starting twice does nothing; downloads run one at a time in sequence.
			if(_isStarted)
			{
				return;
			}
			if(Count > 0)
			{
				Current = this.Peek ();
				var next = this.Dequeue ();
				// Counted after the dequeue, so the one in progress is added back: 4 queued gives
				// 4. Set before the load, whose callback comes at once for a cached bundle. A
				// restart after the queue ran out counts its own downloads.
				_total = this.Count + 1;
				_downloaded = 0f;
				_failed = 0f;
				_isStarted = true;
				ResourcesCache.LoadBundle (next.Key, ExternalResourceLoaded, next.Value, false, true, true, OnExternalResourceError);
			}
			else if(queueCallback != null)
			{
				queueCallback();
			}
		}
		
		private void ExternalResourceLoaded(ExternalResource resource)
		{
			// Blank Current means nothing is downloading between items.
			Current = new KeyValuePair<string, int>("", 0);
			_downloaded++;
			if(elementCallback != null)
			{
				elementCallback(resource);
			}
			
			ProcessNext();
		}
		
		/// <summary>
		/// Error path: counts as failed and continues with the next item so the queue still
		/// finishes.
		/// </summary>
		private void OnExternalResourceError(string url, string error)
		{
			Current = new KeyValuePair<string, int>("", 0);
			_failed++;
			
			ProcessNext();
		}
		/// <summary>
		/// Items enqueued after start still download but are not counted in the total, so progress
		/// can stay clamped at 1. Once the queue runs out it can be started again.
		/// </summary>
		private void ProcessNext()
		{
			_isStarted = this.Count > 0;
			if(this.Count > 0)
			{
				Current = this.Peek ();
				var next = this.Dequeue ();
				ResourcesCache.LoadBundle (next.Key, ExternalResourceLoaded, next.Value, false, true, true, OnExternalResourceError);
			}
			else if(this.Count == 0 && queueCallback != null)
			{
				queueCallback();
			}	
		}
	}
}
