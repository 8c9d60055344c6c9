/*
 * Static entry point that hands JSON text to JSONNode.Parse.
 */
namespace UTNotifications
{
    public static class JSON {
        public static JSONNode Parse(string aJSON) {
            return JSONNode.Parse(aJSON);
        }
    }
}
