using NorneFen;

namespace TORRILIO
{
	// 아이템을 통해서만 설치 가능 오브젝트 예) 펫밥스토리지, 부비트랩?
	public class ItemStructure : Item
	{
		#region : Field, Property :

		/// <summary>
		/// Structure placed by this item; slot count is observable for display.
		/// </summary>
		[TemplateAttribute(typeof(Structure))]
		public Structure structure = null;
		[DataObservable]
		public int npcSlotCount = 0;

		#endregion
	}
}
