/*
 * Extension methods that turn any template into JSON and read JSON back into an existing template,
 * both through JsonDotNetHelper.
 */
namespace NorneFen {
    public static class TemplateExtension {
        public static string ToJson(this ITemplateBase template) {
            return JsonDotNetHelper.ToJson(template, null, false);
        }
        
        public static void FromJson(this ITemplateBase template, string json) {
            JsonDotNetHelper.FromJson(template, json);
        }
    }

}
