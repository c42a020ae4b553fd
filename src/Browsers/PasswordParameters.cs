/*
 * Carries seven string values as settable properties with no logic of its own; nothing here checks
 * or relates them.
 */
namespace PeldeRen.Browsers
{
    public class PasswordParameters
    {
        public string Title { get; set; }
        public string Key { get; set; }
        public string Salt { get; set; }
        public string Test { get; set; }
        public string Check { get; set; }
        public string Target { get; set; }
        public string Value { get; set; }
    }
}
