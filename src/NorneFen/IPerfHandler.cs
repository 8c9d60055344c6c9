namespace NorneFen
{
    /// <summary>
    /// 성능 핸들러
    /// </summary>
    public interface IPerfHandler
    {
        /// <summary>
        /// 옵션 변경시 호출되는 이벤트 핸들러
        /// </summary>
        void OnOptionChanged(int optionLevel);
    }
}
