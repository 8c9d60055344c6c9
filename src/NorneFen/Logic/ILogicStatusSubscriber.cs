/*
 * Receives enter, leave and update notifications for a status of type T.
 */
namespace NorneFen.Logic
{
    public interface ILogicStatusSubscriber<T>
    {
        void OnEnterStatus(T status);
        void OnLeaveStatus(T status);
        void OnUpdateStatus(T status);
    }
}
