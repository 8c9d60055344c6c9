using Newtonsoft.Json;

namespace TORRILIO
{
	public class ItemPetFood : Item
	{
		#region : Field, Property :

		// 먹이고 얻는 펫 경험치
		[JsonProperty]
		public int petExp;

		// 자동으로 이 먹이를 사용하는지 유무
		[JsonProperty]
		public bool autoFeed;

		#endregion
	}
}
