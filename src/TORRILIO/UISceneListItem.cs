using NorneFen;

namespace TORRILIO
{
	/// <summary>
	/// One scene of the scene selection list. Its scene can also be set by hand, for a copy shown
	/// outside the list; OnClickEnter chooses the scene in the scene selection dialog.
	/// </summary>
	public class UISceneListItem : UITemplateListItem
	{
		Scene mScene;

		[DataObservable]
		new public Scene template
		{
			get { return mScene ? mScene : base.template as Scene; }
			set { mScene = value; }
		}

		protected override void ReleaseItem()
		{
			base.ReleaseItem();

			mScene = null;
		}

		[DataFunction]
		public void OnClickEnter()
		{
			var dialog = UIDlgSelectScene.instance;
			if (!dialog || !template)
				return;

			dialog.selectedScene = template;
			dialog.SelectScene();
		}
	}
}
