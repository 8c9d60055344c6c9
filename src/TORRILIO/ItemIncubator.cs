/*
 * Places a pet into an incubator item. ApplyToPet checks the pet's instance id, its owner, whether
 * it is already incubated, and the owner's free incubator slots, then links the pet by setting
 * incubatorId to this item's template id. On success it writes a system log and consumes one unit
 * of the item. hungerSpeed is a data-observable value that this class does not read.
 */
using Newtonsoft.Json;
using NorneFen;
using NorneFen.Network;

namespace TORRILIO
{
	public class ItemIncubator : Item
	{
		#region : Field, Property :

		// 배고픔에 따른 경험치 갱신 속도 조정 수치
		[JsonProperty, DataObservable]
		public float hungerSpeed = 1.0f;

		#endregion

		#region : Member Function : 

		// 인큐에이터 아이템을 펫에 적용합니다. 고유아이디(instanceId)를 채워서 호출하시면 됩니다.
		public bool ApplyToPet(Pet petInstance)
		{
			// 아이디 체크
			if (petInstance.instanceId == System.Guid.Empty)
			{
				LogMon.LogError("ItemIncubator.ApplyToPet() error : Incubator (" +
								this.debugInfo + "), Pet (" + petInstance.debugInfo + ") is not instance !!!");
				return false;
			}

			// 펫 오너 체크
			if (!petInstance.owner)
			{
				LogMon.LogError("ItemIncubator.ApplyToPet() error : Incubator (" +
								this.debugInfo + "), Pet (" + petInstance.debugInfo + ") owner is null !!!");
				return false;
			}
						
			// 이미 인큐베이터에 담겨있는 펫 체크
			if (petInstance.incubator)
			{
				LogMon.LogError("ItemIncubator.ApplyToPet() error : Incubator (" +
								this.debugInfo + "), Pet (" + petInstance.debugInfo + ") is already in Incubator (" + petInstance.incubator.debugInfo + ") !!!");
				return false;
			}
			
			// 인큐베이션 슬랏 모자라면 불가능
			if(petInstance.owner.incubatorSlots >= petInstance.owner.maxIncubatorSlots)
			{
				// Full slots fail without logging an error, unlike the checks above.
				return false;
			}

			// 인큐베이터 설정
			petInstance.incubatorId = this.templateId;

			// The link resolves through the template id; if incubator still does not resolve, the
			// method returns false with incubatorId already set.
			if (!petInstance.incubator)
				return false;

			// 성공시 기록
			petInstance.owner.AddSystemLog(NetworkSystemLogLevel.Information, "Pet.Incubator.Apply").AddLogValues(petInstance, "Pet").AddLogValues(this, "Item");

			// 아이템 삭제
			if (this.instanceId != System.Guid.Empty)
			{
				// Only an item with an instance id is consumed: a stack of 3 becomes 2, while a
				// single item is trashed as Consumed.
				if (this.itemCount > 1)
					--this.itemCount;
				else
					Trash(this.owner, ItemStatus.Consumed, NetworkSystemLogLevel.Information, "Pet.Incubator.Apply.Trash")
						.AddLogValues(petInstance, "Pet")
						.AddLogValues(this, "Item");
			}

			return true;
		}

		#endregion
	}
}
