using UnityEngine;

namespace NorneFen.UI
{
	/// <summary>
	/// UI template that shows one template or one template instance; subclasses follow the changes
	/// through OnChangeTemplate and OnChangeInstance.
	/// </summary>
	public class UITemplateRef : UITemplate
	{
		public EventDelegates1<UITemplateRef> onClickTemplate = new EventDelegates1<UITemplateRef>();

		private ITemplateBase mTemplate;
		private ITemplateInstanceBase mInstance;
		private bool mIsSelected;

		[DataObservable]
		public ITemplateBase template
		{
			get { return mTemplate; }
			set
			{
				if (mTemplate == value)
					return;

				mTemplate = value;
				this.UpdateData("template", template);
				OnChangeTemplate();
			}
		}

		[DataObservable]
		public ITemplateInstanceBase instance
		{
			get { return mInstance; }
			set
			{
				if (mInstance == value)
					return;

				mInstance = value;
				this.UpdateData("instance", instance);
				OnChangeInstance();
			}
		}

		[DataObservable]
		public bool isSelected
		{
			get { return mIsSelected; }
			set { this.CheckUpdateData("isSelected", ref mIsSelected, value); }
		}

		#region UGUI Event Functions
		protected virtual void Awake()
		{
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			onClickTemplate.Clear();
		}
		#endregion

		#region Object Cache
		protected virtual void InstantiateFromCache()
		{
		}

		/// <summary>
		/// A copy going back to the cache drops what it showed and its click listeners, so its
		/// next user starts clean.
		/// </summary>
		protected virtual void OnReturnToCache()
		{
			template = null;
			instance = null;
			isSelected = false;
			onClickTemplate.Clear();
		}
		#endregion

		protected virtual void OnChangeTemplate()
		{
		}

		protected virtual void OnChangeInstance()
		{
		}

		[DataFunction]
		public virtual void OnClickTemplate()
		{
			onClickTemplate.Invoke(this);
		}
	}
}
