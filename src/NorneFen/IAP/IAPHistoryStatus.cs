
/*
 * Statuses are grouped in blocks of ten: 0, 10 to 12, 20 to 24 and 30 to 32. Each member after a
 * seeded one counts up by one, so ObserverFailure is 32.
 */
namespace NorneFen.IAP
{
    public enum IAPHistoryStatus
    {
        // ERROR
        None,
        // IAP
        WaitingIAP = 10,
        SuccessIAP,
        FailureIAP,
        // CONFIRM
        WaitingConfirm = 20,
        ReceivedConfirm,
        ErrorConfirm,
        SuccessConfirm,
        FailureConfirm,

        // CALLBACK
        Sucess = 30,
        Failure,

        ObserverFailure,
    }
}
