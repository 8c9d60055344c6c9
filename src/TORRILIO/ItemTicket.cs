using UnityEngine;
using NorneFen;

namespace TORRILIO
{
    /// <summary>
    /// 아이템 마다 리젼을 설정한다.
    /// 하급 티켓 - 하급 리젼에서만 사용이 가능하다
    /// 중급 티켓 - 중급 리젼에서만 사용이 가능하다
    /// 상급 티켓 - 상급 리젼에서만 사용이 가능하고, 상급 리젼 도착시 상급 티켓이 지급된다.
    /// </summary>
    public class ItemTicket : Item
    {
        /// <summary>
        /// Tier deciding which region the ticket works in.
        /// </summary>
        public TicketType ticketType;                       // 이 Item이 어떤 type 인지 선언한다.
    }
}
