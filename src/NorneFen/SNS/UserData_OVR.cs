/*
 * Platform data that carries only the back-link to its SNSUser.
 */
namespace NorneFen.SNS {
    public class UserData_OVR : ISNSUserPlatformData {
        public SNSUser snsUser { get; set; }
    }
}
